// Stands in for the FullMotion InSim client library, which no package registry serves: the
// packet layout both ends of InSim share; stubs/LfsHost compiles this file too.
using System;
using System.IO;
using System.Text;

namespace FullMotion.LiveForSpeed.InSim
{
    /// <summary>
    /// Builds and reads InSim packets: a four-byte header and fixed, zero-terminated text fields.
    /// </summary>
    static class Packets
    {
        static readonly Encoding text = Encoding.Latin1;

        public static byte[] Packet(int size, byte type, byte requestId, byte first)
        {
            byte[] packet = new byte[size];
            packet[0] = (byte)size;
            packet[1] = type;
            packet[2] = requestId;
            packet[3] = first;
            return packet;
        }

        /// <summary>
        /// The next packet of a TCP stream: the Size byte, then the rest; null at its end.
        /// </summary>
        public static byte[] ReadPacket(Stream stream)
        {
            int size = stream.ReadByte();
            if (size <= 0)
                return null;
            byte[] packet = new byte[size];
            packet[0] = (byte)size;
            stream.ReadExactly(packet, 1, size - 1);
            return packet;
        }

        /// <summary>
        /// Writes a zero-terminated text into a fixed field, cut to fit.
        /// </summary>
        public static void Put(byte[] packet, int offset, int length, string value)
        {
            byte[] bytes = text.GetBytes(value ?? "");
            Array.Copy(bytes, 0, packet, offset, Math.Min(bytes.Length, length - 1));
        }

        public static string Get(byte[] packet, int offset, int length)
        {
            length = Math.Min(length, packet.Length - offset);
            int end = Array.IndexOf(packet, (byte)0, offset, length);
            return text.GetString(packet, offset, (end < 0 ? offset + length : end) - offset);
        }
    }
}
