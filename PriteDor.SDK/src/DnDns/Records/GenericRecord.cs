// Replaces the missing part of the DnDns library: records of types it does not parse.
using System;
using System.IO;
using DnDns.Query;

namespace DnDns.Records
{
    /// <summary>
    /// Keeps the record's data as raw bytes; Answer shows them in the RFC 3597 form "\# length hex".
    /// </summary>
    public sealed class GenericRecord : DnsRecordBase
    {
        public byte[] Data { get; private set; }

        public GenericRecord(RecordHeader dnsHeader) : base(dnsHeader)
        {
        }

        public override void ParseRecord(ref MemoryStream ms)
        {
            Data = DnsWire.ReadBytes(ms, DnsHeader.DataLength);
            Answer = "\\# " + Data.Length + " " + Convert.ToHexString(Data).ToLowerInvariant();
        }

        protected override byte[] GetRData()
        {
            return Data ?? new byte[0];
        }
    }
}
