// Replaces the missing part of the DnDns library: the SRV record (RFC 2782).
using System.IO;
using DnDns.Query;

namespace DnDns.Records
{
    /// <summary>
    /// Priority, weight, port and the target host. HostName has no trailing dot, so a target
    /// written as an address ("127.0.0.1.") reads as one; a target of "." means no service.
    /// </summary>
    public sealed class SrvRecord : DnsRecordBase
    {
        public ushort Priority { get; private set; }

        public ushort Weight { get; private set; }

        public ushort Port { get; private set; }

        public string HostName { get; private set; }

        public SrvRecord(RecordHeader dnsHeader) : base(dnsHeader)
        {
        }

        public override void ParseRecord(ref MemoryStream ms)
        {
            long start = ms.Position;
            Priority = DnsWire.ReadUShort(ms);
            Weight = DnsWire.ReadUShort(ms);
            Port = DnsWire.ReadUShort(ms);
            HostName = DnsWire.ReadName(ms);
            if (ms.Position - start != DnsHeader.DataLength)
                ErrorMsg = "SRV data is " + (ms.Position - start) + " bytes, its header says " + DnsHeader.DataLength;
            Answer = "Priority: " + Priority + ", Weight: " + Weight + ", Port: " + Port + ", HostName: " + HostName;
        }

        protected override byte[] GetRData()
        {
            var ms = new MemoryStream();
            DnsWire.WriteUShort(ms, Priority);
            DnsWire.WriteUShort(ms, Weight);
            DnsWire.WriteUShort(ms, Port);
            DnsWire.WriteName(ms, HostName);
            return ms.ToArray();
        }
    }
}
