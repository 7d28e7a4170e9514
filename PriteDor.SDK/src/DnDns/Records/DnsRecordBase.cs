// Replaces the missing part of the DnDns library: what all record types share.
using System.IO;

namespace DnDns.Records
{
    /// <summary>
    /// A record built from its already parsed header; ParseRecord reads the data that follows it.
    /// </summary>
    public abstract class DnsRecordBase : IDnsRecord
    {
        protected DnsRecordBase(RecordHeader dnsHeader)
        {
            DnsHeader = dnsHeader;
        }

        public RecordHeader DnsHeader { get; private set; }

        public string Answer { get; protected set; }

        public string ErrorMsg { get; protected set; }

        public abstract void ParseRecord(ref MemoryStream ms);

        /// <summary>
        /// The record's data in wire form.
        /// </summary>
        protected abstract byte[] GetRData();

        /// <summary>
        /// The whole record, header and data, names uncompressed.
        /// </summary>
        public byte[] GetMessageBytes()
        {
            byte[] rdata = GetRData();
            DnsHeader.DataLength = (ushort)rdata.Length;
            var ms = new MemoryStream();
            DnsHeader.WriteTo(ms);
            ms.Write(rdata, 0, rdata.Length);
            return ms.ToArray();
        }

        public override string ToString()
        {
            return DnsHeader + "\t" + Answer;
        }
    }
}
