/*
 * Contract for DNS records that parse themselves from a stream passed by reference, then expose
 * their header, answer text, error text and bytes.
 */
using System.IO;
using DnDns.Query;
using DnDns.Enums;

namespace DnDns.Records
{
    public interface IDnsRecord
    {
        RecordHeader DnsHeader { get; }

        string Answer { get; }

        string ErrorMsg { get; }

        void ParseRecord(ref MemoryStream ms);

        string ToString();

        byte[] GetMessageBytes();
    }
}
