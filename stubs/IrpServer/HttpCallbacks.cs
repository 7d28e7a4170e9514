// Stand-in for the registration/authentication server the PriteDor app talks to: its HTTP part,
// a tiny HTTP/1.1 listener for the push callbacks. /ack/<transid>?secret=<secret>&status=allow
// records "allow", /deny/<transid> records "deny" (any method); anything else is 404.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace IrpServer
{
    public sealed partial class RegistrationServer
    {
        async Task ServeHttp(TcpClient client)
        {
            var stream = client.GetStream();
            var data = new MemoryStream();
            var buffer = new byte[4096];
            int headerEnd;
            while ((headerEnd = IndexOf(data, "\r\n\r\n")) < 0)
            {
                int n = await stream.ReadAsync(buffer, stop.Token);
                if (n == 0 || data.Length > 16384) return;
                data.Write(buffer, 0, n);
            }
            string[] lines = Encoding.ASCII.GetString(data.GetBuffer(), 0, headerEnd).Split("\r\n");
            string[] requestLine = lines[0].Split(' ');
            if (requestLine.Length < 2) return;
            string length = lines.Skip(1).Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring(15).Trim()).FirstOrDefault();
            // Only a body sized by Content-Length is read before replying; a chunked body is not,
            // whereas an HTTP/1.1 server has to accept chunked transfer coding.
            long remaining = (length == null ? 0 : long.Parse(length)) - (data.Length - headerEnd - 4);
            while (remaining > 0) // the body is not used; read it so the client sees a clean close
            {
                int n = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, remaining)), stop.Token);
                if (n == 0) break;
                remaining -= n;
            }

            var (status, body) = Route(requestLine[1]);
            Write($"[http] {requestLine[0]} {Redact(requestLine[1])} -> {status} {body}");
            string reason = status == 200 ? "OK" : "Not Found";
            byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {bodyBytes.Length}\r\nConnection: close\r\n\r\n");
            await stream.WriteAsync(head, stop.Token);
            await stream.WriteAsync(bodyBytes, stop.Token);
            await stream.FlushAsync(stop.Token);
        }

        (int, string) Route(string target)
        {
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q), query = q < 0 ? "" : target.Substring(q + 1);
            string[] segments = path.Trim('/').Split('/');
            if (segments.Length != 2) return (404, "not found");
            lock (transactions)
            {
                if (!transactions.TryGetValue(segments[1], out var t)) return (404, "not found");
                if (segments[0] == "ack" && Param(query, "secret") == t.Secret && Param(query, "status") == "allow")
                    t.Outcome = "allow";
                else if (segments[0] == "deny")
                    t.Outcome = "deny";
                else
                    return (404, "not found");
                return (200, $"{t.Outcome} {t.Uid}");
            }
        }

        static string Param(string query, string name) => query.Split('&')
            .Select(p => p.Split('=', 2)).Where(p => p.Length == 2 && p[0] == name)
            .Select(p => Uri.UnescapeDataString(p[1])).FirstOrDefault();

        static string Redact(string target)
        {
            int i = target.IndexOf("secret=", StringComparison.Ordinal);
            if (i < 0) return target;
            int end = target.IndexOf('&', i);
            return target.Substring(0, i + 7) + "***" + (end < 0 ? "" : target.Substring(end));
        }

        static int IndexOf(MemoryStream data, string marker)
        {
            byte[] m = Encoding.ASCII.GetBytes(marker), d = data.GetBuffer();
            for (int i = 0; i + m.Length <= data.Length; i++)
                if (d.AsSpan(i, m.Length).SequenceEqual(m)) return i;
            return -1;
        }
    }
}
