// Stand-in for the registration/authentication server the PriteDor app talks to: its IRP part.
// One XML <Message> in, one out, per step: Get_Capabilities, STARTTLS (then TLS on the same
// connection), UPA, Get_User, Put_CSR, Get_Certificate, Update_User.
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace IrpServer
{
    public sealed partial class RegistrationServer
    {
        sealed class Session { public bool Secure; public User User; }

        readonly record struct Result(bool Ok, string Note, (string Name, string Value)[] Fields);

        static Result Ok(string note, params (string, string)[] fields) => new(true, note, fields);
        static Result Fail(string reason) => new(false, reason, new[] { ("Reason", reason) });

        async Task ServeIrp(TcpClient client)
        {
            string peer = client.Client.RemoteEndPoint?.ToString();
            Stream stream = client.GetStream();
            var session = new Session();
            Write($"[irp] {peer} connected");
            try
            {
                while (true)
                {
                    var (text, message) = await ReadMessage(stream);
                    if (text == null) break;
                    string type = (string)message?.Element("Message_Type") ?? (string)message?.Element("Message_Request_Type") ?? "";
                    var result = message == null ? Fail("not an XML Message") : Handle(session, type, message);
                    var reply = new XElement("Message",
                        new XElement("Message_Request_Type", type),
                        new XElement("Request_Status", result.Ok ? "success" : "failure"),
                        message?.Element("MessageID") is XElement id ? new XElement("MessageID", id.Value) : null,
                        result.Fields.Select(f => new XElement(f.Name, f.Value)));
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
                    await stream.WriteAsync(bytes, stop.Token);
                    await stream.FlushAsync(stop.Token);
                    Write($"[irp] {peer} {(type == "" ? "?" : type)} -> {(result.Ok ? "success" : "failure")}{(result.Note == null ? "" : ": " + result.Note)}");
                    if (result.Ok && type == "STARTTLS")
                    {
                        var ssl = new SslStream(stream, false);
                        await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificateSelectionCallback = (_, host) => TlsCertificate(host) }, stop.Token);
                        stream = ssl;
                        session.Secure = true;
                        Write($"[irp] {peer} TLS established ({ssl.SslProtocol})");
                    }
                }
            }
            finally
            {
                stream.Dispose();
                Write($"[irp] {peer} closed");
            }
        }

        /// <summary>Reads until the text ends with "Message>" and parses; (null, null) at end of stream.</summary>
        async Task<(string, XElement)> ReadMessage(Stream stream)
        {
            var data = new MemoryStream();
            var buffer = new byte[4096];
            while (true)
            {
                int n = await stream.ReadAsync(buffer, stop.Token);
                if (n == 0) return (null, null);
                data.Write(buffer, 0, n);
                if (data.Length > 1 << 20) throw new InvalidDataException("message too large");
                string text = Encoding.UTF8.GetString(data.GetBuffer(), 0, (int)data.Length);
                if (!text.EndsWith("Message>")) continue;
                try
                {
                    var root = XDocument.Parse(text).Root;
                    return (text, root.Name.LocalName == "Message" ? root : null);
                }
                catch (XmlException)
                {
                    if (text.EndsWith("</Message>")) return (text, null); // complete but broken
                }
            }
        }

        Result Handle(Session s, string type, XElement m)
        {
            string uid = (string)m.Element("UserID");
            if (type is "Get_User" or "Put_CSR" or "Get_Certificate" or "Update_User")
            {
                if (s.User == null) return Fail("not authenticated (UPA first)");
                if (uid != null && !uid.Equals(s.User.Uid, StringComparison.OrdinalIgnoreCase)) return Fail("UserID is not the authenticated user");
            }
            var u = s.User;
            switch (type)
            {
                case "Get_Capabilities":
                    return Ok(null, ("Capability", "TLS"), ("Capability", "UPA"), ("Protocol_Version", "2.0"));
                case "STARTTLS":
                    return s.Secure ? Fail("already secure") : Ok(null);
                case "UPA":
                    if (!s.Secure) return Fail("UPA needs TLS");
                    var user = FindUser(uid);
                    if (user == null) return Fail("unknown user " + uid);
                    if ((string)m.Element("Password") != user.Password) return Fail("wrong password for " + uid);
                    s.User = user;
                    return Ok(user.Uid, ("UserID", user.Uid));
                case "Get_User":
                    return Ok(u.Uid, ("Common_Name", u.CommonName), ("Email_Address", u.Uid), ("Country_Code", u.Country),
                        ("Organization", u.Org), ("Organization_Unit", u.OrgUnit), ("UserID", u.Uid));
                case "Put_CSR":
                    try
                    {
                        var cert = Issue((string)m.Element("CSR") ?? "", u.Uid);
                        u.Certificate = cert;
                        return Ok($"issued serial {cert.SerialNumber} to {cert.Subject}", ("CSR_Name", u.Uid));
                    }
                    catch (Exception e) // anything wrong with the CSR: bad PEM, bad DER, bad signature, wrong subject
                    {
                        return Fail("CSR rejected: " + e.Message);
                    }
                case "Get_Certificate":
                    if (u.Certificate == null) return Fail("no certificate issued for " + u.Uid);
                    // The PEM's line breaks go as the text "&#13;&#10;", which the app turns back into CR LF.
                    return Ok("serial " + u.Certificate.SerialNumber, ("Certificate_Name", u.Uid), ("Certificate", u.Certificate.ExportCertificatePem().Replace("\n", "&#13;&#10;")));
                case "Update_User":
                    string token = (string)m.Element("Reg_ID");
                    if (string.IsNullOrEmpty(token)) return Fail("no Reg_ID");
                    u.DeviceToken = token;
                    return Ok($"{u.Uid} device token {token}", ("UserID", u.Uid));
                default:
                    return Fail("unknown message type");
            }
        }
    }
}
