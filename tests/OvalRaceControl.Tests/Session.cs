using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LfsHost;
using Xunit;

// Each session sets the working directory that Config reads config.ini from.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OvalRaceControl.Tests
{
    /// <summary>
    /// The program as Main joins it, from a config.ini in a new working directory, against the
    /// stand-in host on a free loopback port; Lines reads what the host printed.
    /// </summary>
    sealed class Session : IDisposable
    {
        readonly List<string> printed = new List<string>();
        readonly Host host;
        int syncs = 200;

        public Session(bool useTcp = true, bool withHost = true)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            File.WriteAllText("config.ini", "[server]\nip = 127.0.0.1\nport = " + Port
                + "\nadmin pass = secret\nuse tcp = " + useTcp + "\ninsim prefix = !\n"
                + "[options]\nrcm clear = 50\nadmin command = rc\n[language translations]\n"
                + "pitlane closed = Pit closed\npitlane open = Pit open\ngreen flag = Green\n"
                + "yellow flag = Yellow\nred flag = Red\n");
            if (withHost)
                host = new Host(Port, line => { lock (printed) printed.Add(line); });
        }

        public int Port { get; }

        public void Start()
        {
            Program program = new Program();
            program.Config();
            program.Setup();
            program.Start();
        }

        public void Type(params string[] commands)
        {
            foreach (string command in commands)
                host.Command(command);
        }

        public List<string> Lines(string start)
        {
            lock (printed)
                return printed.Where(line => line.StartsWith(start)).ToList();
        }

        /// <summary>
        /// Waits up to 5 s until count lines start with start.
        /// </summary>
        public void Wait(string start, int count = 1)
        {
            for (int i = 0; i < 500 && Lines(start).Count < count; i++)
                Thread.Sleep(10);
            Assert.True(Lines(start).Count >= count, "the host saw no " + start);
        }

        /// <summary>
        /// Waits until the program has handled all that was typed before: a new connection gets
        /// its labels after it.
        /// </summary>
        public void Sync()
        {
            syncs++;
            Type("join " + syncs + " sync Sync");
            Wait("BTN ucid=" + syncs + " id=1 ");
        }

        public void Dispose()
        {
            host?.Stop();
        }
    }
}
