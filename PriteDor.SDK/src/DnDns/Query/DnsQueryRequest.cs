// Replaces the missing part of the DnDns library: the query request and its UDP exchange.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using DnDns.Enums;
using DnDns.Security;

namespace DnDns.Query
{
    /// <summary>
    /// A standard query with one question and recursion desired. Resolve sends it over UDP to
    /// port 53 of the server and parses the reply carrying the same id. A time-out or socket
    /// error throws SocketException; a reply with no answers gives an empty Answers.
    /// </summary>
    public class DnsQueryRequest
    {
        const int TimeoutMs = 5000;

        public ushort TransactionID { get; set; }

        public OpCode OpCode { get; set; } = OpCode.QUERY;

        public NsFlags NsFlags { get; set; } = NsFlags.RD;

        public string Name { get; set; }

        public NsType NsType { get; set; }

        public NsClass NsClass { get; set; }

        public DnsQueryRequest()
        {
        }

        public DnsQueryResponse Resolve(string dnsServer, string host, NsType queryType, NsClass queryClass, ProtocolType protocol, IMessageSecurityProvider provider)
        {
            if (protocol != ProtocolType.Udp)
                throw new NotSupportedException("Only UDP queries are supported, not " + protocol);

            TransactionID = (ushort)RandomNumberGenerator.GetInt32(0x10000);
            Name = host;
            NsType = queryType;
            NsClass = queryClass;

            DnsQueryRequest request = provider != null ? provider.SecureMessage(this) : this;
            byte[] message = request.GetMessageBytes();

            var server = new IPEndPoint(IPAddress.Parse(dnsServer), (int)UdpServices.Domain);
            using (var udp = new UdpClient(server.AddressFamily))
            {
                // Connected, so only the server's datagrams are received.
                udp.Connect(server);
                udp.Send(message, message.Length);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
                while (true)
                {
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                        throw new SocketException((int)SocketError.TimedOut);
                    udp.Client.ReceiveTimeout = left;
                    IPEndPoint from = null;
                    byte[] reply = udp.Receive(ref from);
                    // A reply with another id is a stray: keep waiting for ours.
                    if (reply.Length >= 12 && (reply[0] << 8 | reply[1]) == request.TransactionID)
                    {
                        var response = new DnsQueryResponse();
                        response.ParseResponse(reply);
                        return response;
                    }
                }
            }
        }

        public virtual byte[] GetMessageBytes()
        {
            var ms = new MemoryStream();
            DnsWire.WriteUShort(ms, TransactionID);
            DnsWire.WriteUShort(ms, (ushort)(((ushort)OpCode & (ushort)FlagMasks.OpCodeMask) | ((ushort)NsFlags & (ushort)FlagMasks.NsFlagMask)));
            DnsWire.WriteUShort(ms, 1); // questions
            DnsWire.WriteUShort(ms, 0); // answers
            DnsWire.WriteUShort(ms, 0); // authority records
            DnsWire.WriteUShort(ms, 0); // additional records
            DnsWire.WriteName(ms, Name);
            DnsWire.WriteUShort(ms, (ushort)NsType);
            DnsWire.WriteUShort(ms, (ushort)NsClass);
            return ms.ToArray();
        }
    }
}
