// Stand-in for the registration/authentication server the PriteDor app talks to: its DNS part.
// Answers the SRV query _irp._tcp.<domain> (class IN) over UDP for the domains of the users it
// holds with one record: priority 0, weight 0, the IRP port, target labels 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace IrpServer
{
    public sealed partial class RegistrationServer
    {
        const int TypeSrv = 33, TypeAny = 255, ClassIn = 1;

        async Task ServeDns()
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try { request = await dns.ReceiveAsync(stop.Token); }
                catch (SocketException) when (!stop.IsCancellationRequested) { continue; }
                catch (Exception) { return; }
                try
                {
                    byte[] reply = DnsReply(request.Buffer);
                    if (reply != null) await dns.SendAsync(reply, request.RemoteEndPoint, stop.Token);
                }
                catch (Exception e) when (!stop.IsCancellationRequested) { Write("[dns] error: " + e.Message); }
            }
        }

        /// <summary>The reply to one RFC 1035 query, or null for something that is not a query with one question.</summary>
        internal byte[] DnsReply(byte[] q)
        {
            if (q.Length < 12 || (q[2] & 0x80) != 0 || (q[4] << 8 | q[5]) != 1) return null;
            var labels = new List<string>();
            int p = 12;
            while (true)
            {
                if (p >= q.Length) return null;
                int len = q[p++];
                if (len == 0) break;
                if (len > 63 || p + len > q.Length) return null; // no compression in a question
                labels.Add(Encoding.ASCII.GetString(q, p, len));
                p += len;
            }
            if (p + 4 > q.Length) return null;
            int qtype = q[p] << 8 | q[p + 1], qclass = q[p + 2] << 8 | q[p + 3];
            p += 4;
            string name = string.Join(".", labels);
            bool known = labels.Count >= 3 && labels[0].Equals("_irp", StringComparison.OrdinalIgnoreCase)
                && labels[1].Equals("_tcp", StringComparison.OrdinalIgnoreCase) && ServesDomain(string.Join(".", labels.Skip(2)));
            bool answer = known && qclass == ClassIn && (qtype == TypeSrv || qtype == TypeAny);

            var r = new List<byte> { q[0], q[1] };
            r.Add((byte)(0x84 | (q[2] & 0x79)));        // QR, AA; opcode and RD copied
            r.Add((byte)(0x80 | (known ? 0 : 3)));      // RA; NOERROR or NXDOMAIN
            r.AddRange(new byte[] { 0, 1, 0, (byte)(answer ? 1 : 0), 0, 0, 0, 0 });
            r.AddRange(q.Skip(12).Take(p - 12));        // the question as asked
            if (answer)
            {
                var target = new List<byte>();
                foreach (var label in "127.0.0.1".Split('.'))
                {
                    target.Add((byte)label.Length);
                    target.AddRange(Encoding.ASCII.GetBytes(label));
                }
                target.Add(0);
                r.AddRange(new byte[] { 0xC0, 0x0C, 0, TypeSrv, 0, ClassIn, 0, 0, 0, 60, 0, (byte)(6 + target.Count) }); // owner = pointer to the question name, TTL 60
                r.AddRange(new byte[] { 0, 0, 0, 0, (byte)(IrpPort >> 8), (byte)IrpPort });                           // priority 0, weight 0, port
                r.AddRange(target);
            }
            Write($"[dns] {name} type {qtype} class {qclass} -> " + (answer ? $"SRV 0 0 {IrpPort} 127.0.0.1" : known ? "no records" : "NXDOMAIN"));
            return r.ToArray();
        }
    }
}
