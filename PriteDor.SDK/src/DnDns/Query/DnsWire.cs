// Replaces the missing part of the DnDns library: reading and writing the wire format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DnDns.Query
{
    /// <summary>
    /// Big-endian numbers and domain names as they appear in DNS messages. Names are read with
    /// compression pointers followed (also pointers reached through pointers) and given without
    /// the trailing dot; the root name is ".".
    /// </summary>
    internal static class DnsWire
    {
        const int MaxJumps = 128;

        internal static int ReadByte(Stream ms)
        {
            int b = ms.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("DNS message ends early");
            return b;
        }

        internal static ushort ReadUShort(Stream ms)
        {
            return (ushort)(ReadByte(ms) << 8 | ReadByte(ms));
        }

        internal static uint ReadUInt(Stream ms)
        {
            return (uint)ReadUShort(ms) << 16 | ReadUShort(ms);
        }

        internal static byte[] ReadBytes(Stream ms, int count)
        {
            byte[] data = new byte[count];
            if (ms.Read(data, 0, count) != count)
                throw new EndOfStreamException("DNS message ends early");
            return data;
        }

        internal static string ReadName(Stream ms)
        {
            var labels = new List<string>();
            long resume = -1;
            int jumps = 0;
            while (true)
            {
                int len = ReadByte(ms);
                if (len == 0)
                    break;
                if ((len & 0xC0) == 0xC0)
                {
                    int offset = (len & 0x3F) << 8 | ReadByte(ms);
                    if (++jumps > MaxJumps)
                        throw new InvalidDataException("Compression pointers loop in a name");
                    if (resume < 0)
                        resume = ms.Position;
                    ms.Position = offset;
                    continue;
                }
                if ((len & 0xC0) != 0)
                    throw new InvalidDataException("Unsupported label type 0x" + len.ToString("X2"));
                labels.Add(Encoding.ASCII.GetString(ReadBytes(ms, len)));
            }
            if (resume >= 0)
                ms.Position = resume;
            return labels.Count == 0 ? "." : string.Join(".", labels);
        }

        internal static void WriteUShort(Stream ms, ushort value)
        {
            ms.WriteByte((byte)(value >> 8));
            ms.WriteByte((byte)value);
        }

        internal static void WriteUInt(Stream ms, uint value)
        {
            WriteUShort(ms, (ushort)(value >> 16));
            WriteUShort(ms, (ushort)value);
        }

        /// <summary>
        /// Writes the name uncompressed. A trailing dot is optional; "" and "." are the root.
        /// </summary>
        internal static void WriteName(Stream ms, string name)
        {
            string trimmed = name.EndsWith(".") ? name.Substring(0, name.Length - 1) : name;
            if (trimmed.Length > 0)
            {
                foreach (string label in trimmed.Split('.'))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(label);
                    if (bytes.Length == 0 || bytes.Length > 63)
                        throw new ArgumentException("Invalid label in DNS name: " + name);
                    ms.WriteByte((byte)bytes.Length);
                    ms.Write(bytes, 0, bytes.Length);
                }
            }
            ms.WriteByte(0);
        }
    }
}
