// Replaces the missing part of the DnDns library: the common part of a resource record.
using System.IO;
using DnDns.Enums;
using DnDns.Query;

namespace DnDns.Records
{
    /// <summary>
    /// Owner name, type, class, time to live and data length, the fields before a record's data.
    /// </summary>
    public class RecordHeader
    {
        public string Name { get; set; }

        public NsType NsType { get; set; }

        public NsClass NsClass { get; set; }

        public int TimeToLive { get; set; }

        public ushort DataLength { get; set; }

        public RecordHeader()
        {
        }

        public RecordHeader(string name, NsType nsType, NsClass nsClass, int timeToLive)
        {
            Name = name;
            NsType = nsType;
            NsClass = nsClass;
            TimeToLive = timeToLive;
        }

        /// <summary>
        /// Reads the header at the stream's position, leaving it at the record's data.
        /// </summary>
        public void ParseRecordHeader(ref MemoryStream ms)
        {
            Name = DnsWire.ReadName(ms);
            NsType = (NsType)DnsWire.ReadUShort(ms);
            NsClass = (NsClass)DnsWire.ReadUShort(ms);
            uint ttl = DnsWire.ReadUInt(ms);
            TimeToLive = ttl > int.MaxValue ? 0 : (int)ttl;
            DataLength = DnsWire.ReadUShort(ms);
        }

        internal void WriteTo(Stream ms)
        {
            DnsWire.WriteName(ms, Name);
            DnsWire.WriteUShort(ms, (ushort)NsType);
            DnsWire.WriteUShort(ms, (ushort)NsClass);
            DnsWire.WriteUInt(ms, (uint)TimeToLive);
            DnsWire.WriteUShort(ms, DataLength);
        }

        public override string ToString()
        {
            return Name + "\t" + TimeToLive + "\t" + NsClass + "\t" + NsType;
        }
    }
}
