/*
 * Runs the program end to end through Session. Each test writes a config.ini, starts the program
 * against a local host, types host commands such as join, say, click, race, pit, leave and drop,
 * and then checks the lines the host recorded, picked by prefix. Replies arrive after Type
 * returns, so tests first call Wait for a known line or Sync, which joins a fresh connection and
 * waits for its first label.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace OvalRaceControl.Tests
{
    public class ProgramTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StartIntroducesTheProgramAndAsksForConnectionsAndPlayers(bool useTcp)
        {
            using Session s = new Session(useTcp);
            s.Start();
            // TINY subt=14 is the last startup line, so asserting before it arrives could compare
            // a partial list.
            s.Wait("TINY subt=14");
            // Lines starting with TCP are left out so that one expected list serves both transport
            // modes.
            Assert.Equal(new[]
            {
                "ISI name=Race Control Sy prefix=! admin=secret flags=16 interval=1000",
                "MST Race Control System Restarting...", "MST Oval Race Control", "MST Version: 1.0.0.0",
                "MST Oval Race Control", "TINY subt=13", "TINY subt=14"
            }, s.Lines("").Where(line => !line.StartsWith("TCP")));
        }

        [Fact]
        public void StartEndsInItsCatchWhenNoHostListens()
        {
            using Session s = new Session(withHost: false);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // An empty reader makes any console read the program does return at once instead of
            // blocking the test.
            Console.SetIn(new StringReader(""));
            try
            {
                s.Start();
            }
            finally
            {
                // Restoring in finally keeps later tests writing to the real console even if Start
                // throws.
                Console.SetOut(console);
            }
            // With no host listening, the printed output must still name the configured loopback
            // address and the probe port.
            Assert.Contains("127.0.0.1:" + s.Port, output.ToString());
            Assert.DoesNotContain("Connected", output.ToString());
        }

        [Fact]
        public void DriversGetTheLabelsButTheHostDoesNot()
        {
            using Session s = new Session();
            // Typed before Start, so this checks that a connection already present at startup also
            // gets its labels.
            s.Type("join 5 early Early");
            s.Start();
            s.Wait("BTN ucid=5 id=1 ");
            s.Type("join 6 late Late");
            s.Wait("BTN ucid=6 id=1 ");
            Assert.Equal(new[]
            {
                "BTN ucid=5 id=2 style=96 L=5 T=170 W=40 H=10 text=Pit closed",
                "BTN ucid=5 id=1 style=96 L=5 T=180 W=40 H=10 text=Red"
            }, s.Lines("BTN ucid=5 "));
            Assert.Equal(2, s.Lines("BTN ucid=6 ").Count);
            // Connection 0 is the host itself and must receive no buttons.
            Assert.Empty(s.Lines("BTN ucid=0 "));
        }

        [Fact]
        public void AdminCommandWithThePrefixOpensThePanelForAdminsOnly()
        {
            using Session s = new Session();
            s.Start();
            // Only the last say should open the panel: the first comes from a guest and the second
            // lacks the ! prefix.
            s.Type("join 1 boss Boss admin", "join 2 guest Guest", "say 2 !rc", "say 1 rc", "say 1 !rc");
            s.Sync();
            Assert.Equal(2, s.Lines("BTN ucid=2 ").Count);
            // Skipping the two label buttons leaves the panel, whose sorted ids must be exactly 2
            // through 17.
            Assert.Equal(Enumerable.Range(2, 16), s.Lines("BTN ucid=1 ").Skip(2)
                .Select(line => int.Parse(line.Split(' ')[2].Substring(3))).OrderBy(id => id));
        }

        [Theory]
        [InlineData(3, 2, 103, "Pit open", "^2")]
        [InlineData(4, 2, 96, "Pit closed", "^1")]
        [InlineData(5, 1, 103, "Green", "^2")]
        [InlineData(6, 1, 97, "Yellow", "^3")]
        [InlineData(7, 1, 96, "Red", "^1")]
        public void PitAndFlagButtonsTellEveryKnownDriver(int button, int label, int style, string text,
            string colour)
        {
            using Session s = new Session();
            s.Start();
            // Connection 3 joins and then leaves, so it must not be told about the change.
            s.Type("join 1 boss Boss admin", "join 2 bob Bob", "join 3 gone Gone", "leave 3", "click 1 " + button);
            s.Wait("MST /rcc_all");
            Assert.Equal(new[] { "MST /rcm " + colour + text, "MST /rcm_all", "MST /rcc_all" }, s.Lines("MST /"));
            Assert.Equal("MST /rcc_all", s.Lines("M").Last());
            foreach (int ucid in new[] { 1, 2 })
            {
                Assert.Equal(new[] { "MTC ucid=" + ucid + " " + colour + text }, s.Lines("MTC ucid=" + ucid));
                // Each driver gets two buttons with this id: the first label and its update.
                Assert.Equal(2, s.Lines("BTN ucid=" + ucid + " id=" + label + " ").Count);
                Assert.Matches("style=" + style + " .* text=" + text + "$",
                    s.Lines("BTN ucid=" + ucid + " id=" + label + " ").Last());
            }
            Assert.Equal(2, s.Lines("BTN ucid=3 ").Count);
            Assert.Empty(s.Lines("MTC ucid=3"));
        }

        [Theory]
        [InlineData(8, "")]
        [InlineData(9, "/p_dt")]
        [InlineData(10, "/p_sg")]
        [InlineData(11, "/p_30")]
        [InlineData(12, "/p_45")]
        public void ChosenPenaltyIsShownToTheAdminAndGivenOnPitEntryOnly(int button, string command)
        {
            using Session s = new Session();
            s.Start();
            s.Type("join 1 boss Boss admin", "join 2 bob Bob", "race 7 2", "click 1 " + button);
            s.Wait("BTN ucid=1 id=12 ");
            // The chosen penalty button is drawn with style 110 and the rest with 106; button 8
            // with an empty command stands for no penalty.
            Assert.Equal(Enumerable.Range(8, 5).Select(id => "BTN ucid=1 id=" + id + " style=" + (id == button ? 110 : 106)),
                s.Lines("BTN ucid=1 ").Skip(2).Select(line => string.Join(" ", line.Split(' ').Take(4))));
            Assert.Equal(2, s.Lines("BTN ucid=2 ").Count);
            // At most one MST line may result, so only one of these three pit events gives the
            // penalty.
            s.Type("pit 7 0", "pit 9", "pit 7");
            s.Sync();
            string[] given = command == "" ? new string[0] : new[] { "MST " + command + " bob" };
            Assert.Equal(given, s.Lines("MST /p_"));
            Assert.Equal(given.Length, s.Lines("MTC ucid=2 ^3Penalty given").Count);
        }

        [Fact]
        public void CloseDeletesThePanelOfTheClickingAdminOnly()
        {
            using Session s = new Session();
            s.Start();
            s.Type("join 1 boss Boss admin", "join 2 chief Chief admin", "click 1 13");
            s.Sync();
            // Range(3, 15) yields ids 3 to 17 for connection 1; the second admin never opened a
            // panel, so nothing is deleted for it.
            Assert.Equal(Enumerable.Range(3, 15).Select(id => "BFN subt=0 ucid=1 id=" + id), s.Lines("BFN"));
        }

        [Fact]
        public void ProgramConnectsAgainWhenTheHostDrops()
        {
            using Session s = new Session();
            s.Start();
            s.Wait("TINY subt=14");
            s.Type("drop");
            // A second ISI shows the program connected again after the drop and introduced itself
            // anew.
            s.Wait("ISI", 2);
            s.Sync();
        }
    }
}
