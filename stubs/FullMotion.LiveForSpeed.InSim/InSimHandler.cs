// Stands in for the FullMotion InSim client library, which no package registry serves: the
// handler that speaks InSim 5 to a Live for Speed host over TCP or UDP, with only the members
// that OvalRaceControl calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FullMotion.LiveForSpeed.InSim.Enums;
using FullMotion.LiveForSpeed.InSim.EventHandlers;
using FullMotion.LiveForSpeed.InSim.Events;
using static FullMotion.LiveForSpeed.InSim.Packets;

namespace FullMotion.LiveForSpeed.InSim
{
    /// <summary>
    /// What Initialize sends and where it connects.
    /// </summary>
    public class InSimConfiguration
    {
        public string LFSHost { get; set; } = "127.0.0.1";
        public int LFSHostPort { get; set; } = 29999;
        public string AdminPass { get; set; } = "";
        public bool UseTCP { get; set; } = true;
        public string ProgramName { get; set; } = "";
        /// <summary>
        /// A text longer than one packet goes out in several packets; else it is cut.
        /// </summary>
        public bool UseSplitMessages { get; set; }
        public char Prefix { get; set; }
        public bool MultiCarTracking { get; set; }
        public int TrackingInterval { get; set; }
        public int ReconnectRetry { get; set; }
        /// <summary>
        /// When the host closes a TCP connection, connect again up to ReconnectRetry times.
        /// </summary>
        public bool AutoReconnect { get; set; }
    }

    /// <summary>
    /// One connection to the host: Initialize connects, a background thread then reads packets
    /// and raises the events on that thread.
    /// </summary>
    public class InSimHandler
    {
        public enum HandlerState
        {
            Disconnected,
            Connected
        }

        readonly object sendLock = new object();
        volatile HandlerState state = HandlerState.Disconnected;
        TcpClient tcp;
        NetworkStream stream;
        UdpClient udp;

        public InSimConfiguration Configuration { get; } = new InSimConfiguration();

        public HandlerState State
        {
            get { return state; }
        }

        public event RaceTrackNewConnectionHandler RaceTrackConnection;
        public event RaceTrackConnectionLeaveHandler RaceTrackConnectionLeave;
        public event RaceTrackPlayerHandler RaceTrackPlayer;
        public event RaceTrackPlayerRenameHandler RaceTrackPlayerRename;
        public event RaceTrackPlayerPitlaneHandler RaceTrackPlayerPitlane;
        public event MessageEventHandler LFSMessage;
        public event ButtonClickHandler ButtonClick;

        /// <summary>
        /// Connects, sends ISI and waits up to timeoutSeconds for the host's VER; throws, naming
        /// host and port, when the host refuses or stays silent.
        /// </summary>
        public void Initialize(int timeoutSeconds)
        {
            Connect(timeoutSeconds);
            state = HandlerState.Connected;
            new Thread(Receive) { IsBackground = true }.Start();
        }

        /// <summary>
        /// MST: a message, or a host command when it starts with /.
        /// </summary>
        public void SendMessage(string message)
        {
            foreach (string part in Parts(message, 63))
            {
                byte[] packet = Packet(68, 13, 0, 0);
                Put(packet, 4, 64, part);
                Send(packet);
            }
        }

        /// <summary>
        /// MTC: a message to one connection.
        /// </summary>
        public void SendMessageToConnection(string message, byte connectionId)
        {
            foreach (string part in Parts(message, 127))
            {
                byte[] packet = Packet(8 + (part.Length / 4 + 1) * 4, 14, 0, 0);
                packet[4] = connectionId;
                Put(packet, 8, packet.Length - 8, part);
                Send(packet);
            }
        }

        /// <summary>
        /// BTN: shows the button, or updates it when that id is already shown.
        /// </summary>
        public void ShowButton(LfsButton button, byte connectionId)
        {
            string caption = button.Text ?? "";
            if (caption.Length > 239)
                caption = caption.Substring(0, 239);
            byte[] packet = Packet(12 + (caption.Length / 4 + 1) * 4, 45, 1, connectionId);
            packet[4] = button.Id;
            packet[6] = (byte)((byte)button.TextColor | (byte)button.Color
                | (byte)button.TextAlignment | (button.Clickable ? 8 : 0));
            packet[8] = button.Left;
            packet[9] = button.Top;
            packet[10] = button.Width;
            packet[11] = button.Height;
            Put(packet, 12, packet.Length - 12, caption);
            Send(packet);
        }

        /// <summary>
        /// BFN: deletes one button.
        /// </summary>
        public void DeleteButton(byte buttonId, byte connectionId)
        {
            byte[] packet = Packet(8, 42, 0, 0);
            packet[4] = connectionId;
            packet[5] = buttonId;
            Send(packet);
        }

        /// <summary>
        /// TINY NCN: the host answers with an NCN for every connection.
        /// </summary>
        public void RequestConnectionInfo()
        {
            Send(Packet(4, 3, 1, 13));
        }

        /// <summary>
        /// TINY NPL: the host answers with an NPL for every player.
        /// </summary>
        public void RequestPlayerInfo()
        {
            Send(Packet(4, 3, 1, 14));
        }

        void Connect(int timeoutSeconds)
        {
            InSimConfiguration c = Configuration;
            try
            {
                byte[] isi = Packet(44, 1, 1, 0);
                isi[6] = (byte)(c.MultiCarTracking ? 32 : 16);
                isi[9] = (byte)c.Prefix;
                isi[10] = (byte)c.TrackingInterval;
                isi[11] = (byte)(c.TrackingInterval >> 8);
                Put(isi, 12, 16, c.AdminPass);
                Put(isi, 28, 16, c.ProgramName);
                if (c.UseTCP)
                {
                    tcp = new TcpClient();
                    tcp.Connect(c.LFSHost, c.LFSHostPort);
                    stream = tcp.GetStream();
                    stream.ReadTimeout = timeoutSeconds * 1000;
                    stream.Write(isi, 0, isi.Length);
                }
                else
                {
                    udp = new UdpClient();
                    udp.Connect(c.LFSHost, c.LFSHostPort);
                    udp.Client.ReceiveTimeout = timeoutSeconds * 1000;
                    udp.Send(isi, isi.Length);
                }
                byte[] packet;
                do
                {
                    packet = Read();
                    if (packet == null)
                        throw new IOException("the host closed the connection");
                }
                while (packet[1] != 2);
                if (c.UseTCP)
                    stream.ReadTimeout = Timeout.Infinite;
                else
                    udp.Client.ReceiveTimeout = 0;
            }
            catch (Exception e)
            {
                Close();
                throw new Exception("No InSim host answered at " + c.LFSHost + ":" + c.LFSHostPort
                    + ": " + e.Message, e);
            }
        }

        void Close()
        {
            lock (sendLock)
            {
                tcp?.Close();
                udp?.Close();
                tcp = null;
                stream = null;
                udp = null;
            }
        }

        /// <summary>
        /// The next packet, or null when the host closed the TCP connection.
        /// </summary>
        byte[] Read()
        {
            if (!Configuration.UseTCP)
            {
                IPEndPoint from = null;
                return udp.Receive(ref from);
            }
            return ReadPacket(stream);
        }

        void Receive()
        {
            while (true)
            {
                byte[] packet = null;
                try
                {
                    packet = Read();
                }
                catch (Exception)
                {
                }
                if (packet != null)
                    Dispatch(packet);
                else if (!Reconnect())
                {
                    state = HandlerState.Disconnected;
                    return;
                }
            }
        }

        /// <summary>
        /// Connects again, a second apart, while State stays Connected; false when all tries fail.
        /// </summary>
        bool Reconnect()
        {
            Close();
            if (!Configuration.AutoReconnect || !Configuration.UseTCP)
                return false;
            for (int i = 0; i < Configuration.ReconnectRetry; i++)
            {
                Thread.Sleep(1000);
                try
                {
                    Connect(10);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        void Dispatch(byte[] p)
        {
            switch (p[1])
            {
                case 3:
                    if (p[3] == 0)
                        Send(p); // keep-alive: answered with the same
                    break;
                case 11:
                    LFSMessage?.Invoke(this, new Message { ConnectionId = p[4],
                        UserType = (UserType)p[6], MessageText = Get(p, 8, 128) });
                    break;
                case 18:
                    RaceTrackConnection?.Invoke(this, new RaceTrackConnection { ConnectionId = p[3],
                        UserName = Get(p, 4, 24), PlayerName = Get(p, 28, 24),
                        IsAdmin = p[52] == 1, IsRemote = (p[54] & 4) != 0 });
                    break;
                case 19:
                    RaceTrackConnectionLeave?.Invoke(this,
                        new RaceTrackConnectionLeave { ConnectionId = p[3] });
                    break;
                case 20:
                    RaceTrackPlayerRename?.Invoke(this, new RaceTrackPlayerRename { ConnectionId = p[3],
                        PlayerName = Get(p, 4, 24) });
                    break;
                case 21:
                    RaceTrackPlayer?.Invoke(this, new RaceTrackPlayer { PlayerId = p[3],
                        ConnectionId = p[4] });
                    break;
                case 28:
                    RaceTrackPlayerPitlane?.Invoke(this, new RaceTrackPlayerPitlane { PlayerId = p[3],
                        EventType = (Pitlane)p[4] });
                    break;
                case 46:
                    ButtonClick?.Invoke(this, new ButtonClick { ConnectionId = p[3], ButtonId = p[4] });
                    break;
            }
        }

        /// <summary>
        /// Writes a packet; a lost connection is left to the reading thread, which reconnects.
        /// </summary>
        void Send(byte[] packet)
        {
            lock (sendLock)
            {
                try
                {
                    if (stream != null)
                        stream.Write(packet, 0, packet.Length);
                    else
                        udp?.Send(packet, packet.Length);
                }
                catch (Exception e) when (e is IOException || e is SocketException
                    || e is ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// The text in pieces of at most max characters: all of it when UseSplitMessages is set,
        /// else the first piece alone.
        /// </summary>
        List<string> Parts(string message, int max)
        {
            List<string> parts = new List<string>();
            string rest = message ?? "";
            do
            {
                parts.Add(rest.Substring(0, Math.Min(max, rest.Length)));
                rest = rest.Substring(parts[parts.Count - 1].Length);
            }
            while (rest.Length > 0 && Configuration.UseSplitMessages);
            return parts;
        }
    }
}
