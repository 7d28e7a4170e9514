// Replaces the missing part of the DnDns library: the parsed reply.
using System.Collections.Generic;
using System.IO;
using DnDns.Enums;
using DnDns.Records;

namespace DnDns.Query
{
    /// <summary>
    /// The header, and the answer section as records: SRV answers as SrvRecord, any other type as
    /// GenericRecord. The question is skipped; authority and additional records are not read.
    /// </summary>
    public class DnsQueryResponse
    {
        public ushort TransactionID { get; private set; }

        public QueryResponse QueryResponse { get; private set; }

        public OpCode OpCode { get; private set; }

        public NsFlags NsFlags { get; private set; }

        public int RCode { get; private set; }

        public IDnsRecord[] Answers { get; private set; } = new IDnsRecord[0];

        internal void ParseResponse(byte[] message)
        {
            var ms = new MemoryStream(message, false);
            TransactionID = DnsWire.ReadUShort(ms);
            ushort flags = DnsWire.ReadUShort(ms);
            QueryResponse = (QueryResponse)(flags & (ushort)FlagMasks.QueryResponseMask);
            OpCode = (OpCode)(flags & (ushort)FlagMasks.OpCodeMask);
            NsFlags = (NsFlags)(flags & (ushort)FlagMasks.NsFlagMask);
            RCode = flags & (ushort)FlagMasks.RCodeMask;
            int questions = DnsWire.ReadUShort(ms);
            int answers = DnsWire.ReadUShort(ms);
            DnsWire.ReadUShort(ms); // authority records
            DnsWire.ReadUShort(ms); // additional records

            for (int i = 0; i < questions; i++)
            {
                DnsWire.ReadName(ms);
                DnsWire.ReadUInt(ms); // type and class
            }

            var records = new List<IDnsRecord>();
            for (int i = 0; i < answers; i++)
                records.Add(ReadRecord(ref ms));
            Answers = records.ToArray();
        }

        static IDnsRecord ReadRecord(ref MemoryStream ms)
        {
            var header = new RecordHeader();
            header.ParseRecordHeader(ref ms);
            long end = ms.Position + header.DataLength;
            if (end > ms.Length)
                throw new EndOfStreamException("DNS record data ends early");
            IDnsRecord record = header.NsType == NsType.SRV ? new SrvRecord(header) : (IDnsRecord)new GenericRecord(header);
            record.ParseRecord(ref ms);
            ms.Position = end;
            return record;
        }
    }
}
