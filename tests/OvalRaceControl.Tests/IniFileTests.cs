/*
 * Checks INI.IniFile against files written into fresh temporary folders. Reading matches section
 * and key names whatever their case, trims names and values, and gives empty text for an absent
 * key, section or file. Writing changes existing keys, adds new keys and sections, and can start a
 * file that does not exist yet.
 */
using System.IO;
using Xunit;

namespace OvalRaceControl.Tests
{
    public class IniFileTests
    {
        static string NewPath()
        {
            return Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.ini");
        }

        [Fact]
        public void ReadsTrimmedValuesIgnoringCaseAndEmptyWhenMissing()
        {
            string path = NewPath();
            File.WriteAllText(path, "[Server]\n  Admin Pass  =  top secret  \n[other]\nport=1\nlong="
                + new string('x', 300) + "\n");
            INI.IniFile ini = new INI.IniFile(path);
            Assert.Equal("top secret", ini.IniReadValue("server", "admin pass"));
            // port is only under [other], so a lookup stays inside the section it names.
            Assert.Equal("", ini.IniReadValue("server", "port"));
            Assert.Equal("", ini.IniReadValue("missing", "port"));
            // A 300-character value reads back as 254 characters.
            Assert.Equal(254, ini.IniReadValue("other", "long").Length);
            Assert.Equal("", new INI.IniFile(path + ".missing").IniReadValue("other", "port"));
        }

        [Fact]
        public void WritesChangedAndNewKeys()
        {
            string path = NewPath();
            File.WriteAllText(path, "[server]\nport = 1\n\n[options]\nrcm clear = 5");
            INI.IniFile ini = new INI.IniFile(path);
            ini.IniWriteValue("server", "port", "2");
            ini.IniWriteValue("server", "ip", "127.0.0.1");
            ini.IniWriteValue("options", "admin command", "rc");
            ini.IniWriteValue("new", "key", "value");
            Assert.Equal("2", ini.IniReadValue("server", "port"));
            Assert.Equal("127.0.0.1", ini.IniReadValue("server", "ip"));
            // Writes to other sections leave this key as it was.
            Assert.Equal("5", ini.IniReadValue("options", "rcm clear"));
            Assert.Equal("rc", ini.IniReadValue("options", "admin command"));
            Assert.Equal("value", ini.IniReadValue("new", "key"));
            INI.IniFile created = new INI.IniFile(path + ".new");
            created.IniWriteValue("server", "port", "3");
            Assert.Equal("3", created.IniReadValue("server", "port"));
        }
    }
}
