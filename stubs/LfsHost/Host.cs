// Stands in for a Live for Speed host, which these machines can't have: it listens on
// 127.0.0.1 (TCP and UDP on one port) with the InSim packets of shared/insim-packets.md, prints
// each packet the program sends and sends what is typed. Start: dotnet run --project stubs/LfsHost -- PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static FullMotion.LiveForSpeed.InSim.Packets;

namespace LfsHost
{
    /// <summary>
    /// The host's end of InSim, for one program at a time: the one that sent the last ISI.
    /// </summary>
    public class Host
    {
        const string Usage = "usage: join UCID USERNAME NICKNAME [admin] [remote] | leave UCID | race PLID UCID"
            + " | rename UCID NICKNAME | say UCID TEXT | click UCID CLICKID | pit PLID [FACT] | drop | quit";

        record Connection(string UserName, string NickName, bool Admin, bool Remote);

        readonly Action<string> print;
        readonly TcpListener listener;
        readonly UdpClient udp;
        readonly object gate = new object();
        readonly Dictionary<byte, Connection> connections = new Dictionary<byte, Connection>();
        readonly Dictionary<byte, byte> players = new Dictionary<byte, byte>();
        TcpClient tcpProgram;
        IPEndPoint udpProgram;
        char prefix;

        public Host(int port, Action<string> print)
        {
            this.print = print;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(AcceptTcp) { IsBackground = true }.Start();
            new Thread(ReceiveUdp) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            Host host = new Host(int.Parse(args[0]), Console.WriteLine);
            Console.WriteLine("Listening on 127.0.0.1:" + args[0] + ", TCP and UDP; " + Usage);
            string line;
            while ((line = Console.ReadLine()) != null && host.Command(line))
            {
            }
            host.Stop();
        }

        public void Stop()
        {
            listener.Stop();
            udp.Close();
            tcpProgram?.Close();
        }

        /// <summary>
        /// Carries out one typed command; false for quit.
        /// </summary>
        public bool Command(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (gate)
            {
                try
                {
                    byte[] packet = null;
                    switch (w.Length > 0 ? w[0] : "")
                    {
                        case "join" when w.Length >= 4 && w.Skip(4).All(f => f == "admin" || f == "remote"):
                            connections[byte.Parse(w[1])] = new Connection(w[2], w[3], w.Contains("admin"),
                                w.Contains("remote"));
                            packet = Ncn(byte.Parse(w[1]), 0);
                            break;
                        case "leave" when w.Length == 2:
                            packet = Packet(8, 19, 0, byte.Parse(w[1]));
                            connections.Remove(packet[3]);
                            packet[5] = (byte)connections.Count;
                            break;
                        case "race" when w.Length == 3:
                            players[byte.Parse(w[1])] = byte.Parse(w[2]);
                            packet = Npl(byte.Parse(w[1]), 0);
                            break;
                        case "rename" when w.Length == 3:
                            packet = Packet(36, 20, 0, byte.Parse(w[1]));
                            if (connections.TryGetValue(packet[3], out Connection renamed))
                                connections[packet[3]] = renamed with { NickName = w[2] };
                            Put(packet, 4, 24, w[2]);
                            break;
                        case "say" when w.Length >= 3:
                            packet = Packet(136, 11, 0, 0);
                            packet[4] = byte.Parse(w[1]);
                            string said = string.Join(" ", w.Skip(2));
                            string name = connections.TryGetValue(packet[4], out Connection c) ? c.NickName : "";
                            packet[6] = (byte)(said[0] == prefix ? 2 : 1);
                            packet[7] = (byte)Math.Min(127, name.Length + 3);
                            Put(packet, 8, 128, name + " : " + said);
                            break;
                        case "click" when w.Length == 3:
                            packet = Packet(8, 46, 1, byte.Parse(w[1]));
                            packet[4] = byte.Parse(w[2]);
                            break;
                        case "pit" when w.Length == 2 || w.Length == 3:
                            packet = Packet(8, 28, 0, byte.Parse(w[1]));
                            packet[4] = w.Length == 3 ? byte.Parse(w[2]) : (byte)1;
                            break;
                        case "drop" when w.Length == 1:
                            tcpProgram?.Close();
                            tcpProgram = null;
                            return true;
                        case "quit" when w.Length == 1:
                            return false;
                    }
                    if (packet != null)
                    {
                        Send(packet);
                        return true;
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                }
            }
            print(Usage);
            return true;
        }

        void AcceptTcp()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                print("TCP connection from " + client.Client.RemoteEndPoint);
                new Thread(() => ReadTcp(client)) { IsBackground = true }.Start();
            }
        }

        void ReadTcp(TcpClient client)
        {
            try
            {
                byte[] packet;
                while ((packet = ReadPacket(client.GetStream())) != null)
                    Receive(packet, client, null);
            }
            catch (Exception)
            {
            }
            print("TCP connection closed");
        }

        void ReceiveUdp()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet;
                try
                {
                    packet = udp.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }
                if (packet.Length == 0)
                    return; // Stop closed the socket
                Receive(packet, null, from);
            }
        }

        /// <summary>
        /// Prints a packet from the program on one line, and answers ISI and the TINY requests.
        /// </summary>
        void Receive(byte[] p, TcpClient tcpFrom, IPEndPoint udpFrom)
        {
            lock (gate)
            {
                switch (p[1])
                {
                    case 1:
                        tcpProgram = tcpFrom;
                        udpProgram = udpFrom;
                        prefix = (char)p[9];
                        // Any admin password is accepted here and only printed; a real host whose
                        // admin password is set refuses an ISI that carries a different one.
                        print("ISI name=" + Get(p, 28, 16) + " prefix=" + prefix + " admin=" + Get(p, 12, 16)
                            + " flags=" + (p[6] | p[7] << 8) + " interval=" + (p[10] | p[11] << 8));
                        if (p[2] != 0)
                        {
                            byte[] ver = Packet(20, 2, p[2], 0);
                            Put(ver, 4, 8, "0.6");
                            Put(ver, 12, 6, "S2");
                            ver[18] = 5;
                            Send(ver);
                        }
                        break;
                    // A real host sends a TINY with subtype 0 as a keep-alive about every 30
                    // seconds and drops a program that stays silent for about 70. This stub sends
                    // none and never drops a program.
                    case 3:
                        print("TINY subt=" + p[3]);
                        if (p[3] == 13 && p[2] != 0)
                        {
                            Send(Ncn(0, p[2]));
                            foreach (byte ucid in connections.Keys)
                                Send(Ncn(ucid, p[2]));
                        }
                        if (p[3] == 14 && p[2] != 0)
                            foreach (byte plid in players.Keys)
                                Send(Npl(plid, p[2]));
                        break;
                    case 13:
                        print("MST " + Get(p, 4, 64));
                        break;
                    case 14:
                        print("MTC ucid=" + p[4] + " " + Get(p, 8, p.Length - 8));
                        break;
                    case 42:
                        print("BFN subt=" + p[3] + " ucid=" + p[4] + " id=" + p[5]);
                        break;
                    case 45:
                        print("BTN ucid=" + p[3] + " id=" + p[4] + " style=" + p[6] + " L=" + p[8] + " T=" + p[9]
                            + " W=" + p[10] + " H=" + p[11] + " text=" + Get(p, 12, p.Length - 12));
                        break;
                    default:
                        print("packet type " + p[1]);
                        break;
                }
            }
        }

        /// <summary>
        /// NCN for a known connection, or for the host itself under UCID 0.
        /// </summary>
        byte[] Ncn(byte ucid, byte requestId)
        {
            Connection c = ucid == 0 ? new Connection("", "host", true, false) : connections[ucid];
            byte[] packet = Packet(56, 18, requestId, ucid);
            Put(packet, 4, 24, c.UserName);
            Put(packet, 28, 24, c.NickName);
            packet[52] = (byte)(c.Admin ? 1 : 0);
            packet[53] = (byte)connections.Count;
            packet[54] = (byte)(c.Remote ? 4 : 0);
            return packet;
        }

        byte[] Npl(byte plid, byte requestId)
        {
            byte[] packet = Packet(76, 21, requestId, plid);
            packet[4] = players[plid];
            Put(packet, 8, 24, connections.TryGetValue(packet[4], out Connection c) ? c.NickName : "");
            return packet;
        }

        void Send(byte[] packet)
        {
            try
            {
                if (tcpProgram != null)
                    tcpProgram.GetStream().Write(packet, 0, packet.Length);
                else if (udpProgram != null)
                    udp.Send(packet, packet.Length, udpProgram);
            }
            catch (Exception e) when (e is SocketException || e is System.IO.IOException
                || e is ObjectDisposedException || e is InvalidOperationException)
            {
                print("not sent: " + e.Message);
            }
        }
    }
}
