// Stand-in for the registration/authentication server the PriteDor app talks to: it holds the
// users, runs a small certificate authority (trusted by this machine's user while it runs), builds
// push requests and offline codes, and starts the DNS (DnsResponder.cs), IRP (IrpSession.cs) and
// HTTP callback (HttpCallbacks.cs) listeners.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.IO.Pem;

namespace IrpServer
{
    /// <summary>A push request as the phone receives it: notification title and body plus the data keys.</summary>
    public sealed class PushRequest
    {
        public string Title { get; init; }
        public string Body { get; init; }
        public string TransId { get; init; }
        /// <summary>Keys userid, challenge, value, host, peace (the app's Config.NOTIF_* names).</summary>
        public Dictionary<string, string> Data { get; init; }

        /// <summary>One line: {"title":..,"body":..,"data":{...}}, as the phone's push/notification commands take it.</summary>
        public string ToJson() => RegistrationServer.Json(new { title = Title, body = Body, data = Data });
    }

    /// <summary>An offline code: the QR text OAuth-&lt;uid&gt;-&lt;challenge&gt; and the 8 digits it decrypts to.</summary>
    public sealed class OfflineRequest
    {
        public string Qr { get; init; }
        public string Code { get; init; }
    }

    public sealed partial class RegistrationServer : IDisposable
    {
        internal sealed class User
        {
            public string Uid, Password, CommonName, Org, OrgUnit, Country, DeviceToken;
            public X509Certificate2 Certificate;
        }

        sealed class Transaction { public string Uid, Secret, Outcome; }

        static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly Dictionary<string, User> users = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Transaction> transactions = new();
        readonly List<string> log = new();
        readonly TextWriter logWriter;
        readonly CancellationTokenSource stop = new();
        UdpClient dns;
        TcpListener irp, http;
        X509Certificate2 ca, tls;
        readonly Dictionary<string, X509Certificate2> domainTls = new(StringComparer.OrdinalIgnoreCase);

        RegistrationServer(TextWriter log) => logWriter = log;

        public int DnsPort { get; private set; }
        public int IrpPort { get; private set; }
        public int HttpPort { get; private set; }
        /// <summary>Base of the HTTP callback listener, e.g. http://127.0.0.1:40123 (the push's host).</summary>
        public string HttpBase => "http://127.0.0.1:" + HttpPort;
        /// <summary>The CA that signs the users' certificates.</summary>
        public X509Certificate2 CaCertificate => ca;
        /// <summary>Every line logged so far.</summary>
        public IReadOnlyList<string> Log { get { lock (log) return log.ToArray(); } }

        /// <summary>Binds DNS (UDP), IRP (TCP) and HTTP (TCP) on 127.0.0.1; port 0 picks a free one.</summary>
        public static RegistrationServer Start(int dnsPort = 53, int irpPort = 0, int httpPort = 0, TextWriter log = null)
        {
            var s = new RegistrationServer(log);
            try
            {
                s.MakeCertificates();
                s.dns = new UdpClient(new IPEndPoint(IPAddress.Loopback, dnsPort));
                s.DnsPort = ((IPEndPoint)s.dns.Client.LocalEndPoint).Port;
                s.irp = new TcpListener(IPAddress.Loopback, irpPort);
                s.irp.Start();
                s.IrpPort = ((IPEndPoint)s.irp.LocalEndpoint).Port;
                s.http = new TcpListener(IPAddress.Loopback, httpPort);
                s.http.Start();
                s.HttpPort = ((IPEndPoint)s.http.LocalEndpoint).Port;
            }
            catch
            {
                s.Dispose();
                throw;
            }
            _ = s.ServeDns();
            _ = s.AcceptLoop(s.irp, s.ServeIrp);
            _ = s.AcceptLoop(s.http, s.ServeHttp);
            s.Write($"[server] dns udp 127.0.0.1:{s.DnsPort}, irp tcp 127.0.0.1:{s.IrpPort}, http {s.HttpBase}");
            return s;
        }

        public void Dispose()
        {
            if (stop.IsCancellationRequested) return;
            stop.Cancel();
            if (ca != null) Trust(store => store.Remove(ca));
            dns?.Dispose();
            irp?.Stop();
            http?.Stop();
        }

        internal void Write(string line)
        {
            lock (log)
            {
                log.Add(line);
                try { logWriter?.WriteLine(line); logWriter?.Flush(); } catch (ObjectDisposedException) { }
            }
        }

        async Task AcceptLoop(TcpListener listener, Func<TcpClient, Task> serve)
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stop.Token); }
                catch (Exception) { return; }
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try { await serve(client); }
                        catch (Exception e) when (e is IOException or SocketException or OperationCanceledException or ObjectDisposedException) { }
                        catch (Exception e) { Write($"[server] {e.GetType().Name}: {e.Message}"); }
                    }
                });
            }
        }

        internal static string Json(object value) => JsonSerializer.Serialize(value, JsonOptions);

        static string DomainOf(string uid) => new MailAddress(uid).Host;

        #region users

        /// <summary>Adds (or re-adds) a user; returns the registration QR text base64(salt)-base64(uid).</summary>
        public string AddUser(string uid, string commonName = null, string org = "PriteDor Test", string orgUnit = "Users", string country = "US")
        {
            DomainOf(uid); // an e-mail address is required: the app takes its domain for the DNS lookup
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            var user = new User
            {
                Uid = uid, Password = DerivePassword(uid, salt), CommonName = commonName ?? uid.Split('@')[0],
                Org = org, OrgUnit = orgUnit, Country = country
            };
            lock (users) users[uid] = user;
            Write($"[user] added {uid} ({user.CommonName})");
            return Convert.ToBase64String(salt) + "-" + Convert.ToBase64String(Encoding.UTF8.GetBytes(uid));
        }

        /// <summary>The UPA password the app derives from the QR: PBKDF2-HMAC-SHA256(ASCII uid, salt, 64000, 32), hex chars 0-24 and 40-64, lower case.</summary>
        public static string DerivePassword(string uid, byte[] salt)
        {
            string hex = Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(Encoding.ASCII.GetBytes(uid), salt, 64000, HashAlgorithmName.SHA256, 32));
            return (hex.Substring(0, 24) + hex.Substring(40, 24)).ToLowerInvariant();
        }

        internal User FindUser(string uid)
        {
            if (uid == null) return null;
            lock (users) return users.TryGetValue(uid, out var u) ? u : null;
        }

        internal bool ServesDomain(string domain)
        {
            lock (users) return users.Keys.Any(uid => DomainOf(uid).Equals(domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The device token the app sent in Update_User, or null.</summary>
        public string DeviceToken(string uid) => FindUser(uid)?.DeviceToken;

        /// <summary>The certificate issued for the user's CSR, or null.</summary>
        public X509Certificate2 Certificate(string uid) => FindUser(uid)?.Certificate;

        /// <summary>"allow" or "deny" once the phone answered a push, else null.</summary>
        public string Outcome(string transId)
        {
            lock (transactions) return transactions.TryGetValue(transId ?? "", out var t) ? t.Outcome : null;
        }

        #endregion

        #region certificate authority

        void MakeCertificates()
        {
            var now = DateTimeOffset.UtcNow;
            using (var caKey = RSA.Create(2048))
            {
                var req = new CertificateRequest("CN=PriteDor Test CA, O=PriteDor", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.DigitalSignature, true));
                req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
                ca = ThroughPkcs12(req.CreateSelfSigned(now.AddDays(-1), now.AddYears(10)));
            }
            tls = IssueTls("127.0.0.1");
            // This machine's user trusts the CA while the server runs, as a phone trusts a real
            // server's CA; the app checks the server's certificate against it.
            Trust(store => store.Add(X509CertificateLoader.LoadCertificate(ca.RawData)));
        }

        static void Trust(Action<X509Store> change)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            change(store);
        }

        /// <summary>The TLS certificate for the name the client asks for (SNI): one issued for a served domain, else the 127.0.0.1 one.</summary>
        internal X509Certificate2 TlsCertificate(string hostName)
        {
            if (string.IsNullOrEmpty(hostName) || !ServesDomain(hostName)) return tls;
            lock (domainTls)
            {
                if (!domainTls.TryGetValue(hostName, out var cert)) domainTls[hostName] = cert = IssueTls(hostName);
                return cert;
            }
        }

        X509Certificate2 IssueTls(string name)
        {
            var now = DateTimeOffset.UtcNow;
            using var tlsKey = RSA.Create(2048);
            var req = new CertificateRequest("CN=" + name + ", O=PriteDor", tlsKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(name, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(name);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            // Names this CA's key, so a chain finds it and not a same-named CA that an earlier run left trusted.
            req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            using var issued = req.Create(ca, now.AddDays(-1), now.AddYears(1), Serial());
            return ThroughPkcs12(issued.CopyWithPrivateKey(tlsKey));
        }

        // Loading through PKCS#12 gives a key that SslStream and signing can use on every platform.
        static X509Certificate2 ThroughPkcs12(X509Certificate2 cert)
        {
            using (cert) return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);
        }

        static byte[] Serial()
        {
            byte[] serial = RandomNumberGenerator.GetBytes(16);
            serial[0] = (byte)((serial[0] & 0x7F) | 0x40); // positive, full length
            return serial;
        }

        /// <summary>Verifies the PEM CSR's signature and that its subject names the user; signs a 1-year client certificate for it.</summary>
        internal X509Certificate2 Issue(string csrPem, string uid)
        {
            // Read with BouncyCastle: the app's CSR (BouncyCastle, no attributes) leaves out the
            // [0] attributes field, which .NET's CertificateRequest.LoadSigningRequestPem rejects.
            var pem = new PemReader(new StringReader(csrPem)).ReadPemObject();
            if (pem?.Type != "CERTIFICATE REQUEST") throw new CryptographicException("no PEM CERTIFICATE REQUEST");
            var csr = new Pkcs10CertificationRequest(pem.Content);
            if (!csr.Verify()) throw new CryptographicException("the CSR signature does not verify");
            var info = csr.GetCertificationRequestInfo();
            var req = new CertificateRequest(new X500DistinguishedName(info.Subject.GetDerEncoded()),
                PublicKey.CreateFromSubjectPublicKeyInfo(info.SubjectPublicKeyInfo.GetDerEncoded(), out _), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            if (!req.SubjectName.Format(false).Contains(uid, StringComparison.OrdinalIgnoreCase))
                throw new CryptographicException("the CSR subject does not name " + uid);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var now = DateTimeOffset.UtcNow;
            return req.Create(ca, now.AddMinutes(-5), now.AddYears(1), Serial());
        }

        #endregion

        #region push requests and offline codes

        /// <summary>A login (or payment) request for a registered user, encrypted for its certificate and device token.</summary>
        public PushRequest BuildPush(string uid, bool payment = false, string payee = "Example Shop", string amount = "49.90 EUR")
        {
            var user = FindUser(uid) ?? throw new InvalidOperationException("unknown user " + uid);
            if (user.Certificate == null || string.IsNullOrEmpty(user.DeviceToken))
                throw new InvalidOperationException(uid + " has not finished registration (no certificate or device token)");
            string transId = RandomNumberGenerator.GetHexString(16, true);
            string secret = RandomNumberGenerator.GetHexString(24, true);
            string value = payment ? Json(new { payee, amount, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }) : "";
            string digest = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(transId + "|" + user.Uid + "|" + value))).Substring(0, 16);
            string ack = $"{HttpBase}/ack/{transId}?secret={{secret}}&status={{status}}";
            byte[] plain = Encoding.ASCII.GetBytes(Json(new { transid = transId, userid = user.Uid, secret, digest, ack }));
            if (plain.Length > 245) throw new InvalidOperationException("challenge too long for RSA-2048 PKCS#1: " + plain.Length + " bytes");
            string challenge;
            using (var rsa = user.Certificate.GetRSAPublicKey())
                challenge = Convert.ToBase64String(rsa.Encrypt(plain, RSAEncryptionPadding.Pkcs1));
            lock (transactions) transactions[transId] = new Transaction { Uid = user.Uid, Secret = secret };
            Write($"[push] {user.Uid} {(payment ? "payment" : "login")} transid={transId}");
            return new PushRequest
            {
                TransId = transId,
                Title = payment ? "Payment request" : "Login request",
                Body = payment ? "Approve a payment" : "Sign in to " + DomainOf(user.Uid),
                Data = new Dictionary<string, string>
                {
                    ["userid"] = user.Uid, ["challenge"] = challenge, ["value"] = value, ["host"] = HttpBase,
                    ["peace"] = EncryptDenyUrl($"{HttpBase}/deny/{transId}", user.DeviceToken)
                }
            };
        }

        /// <summary>Camellia-128 in counter (SIC) mode, IV 0..15, key PBKDF2 (BouncyCastle's default digest) over the device token, empty salt, 2048 rounds; no padding.</summary>
        public static string EncryptDenyUrl(string url, string deviceToken)
        {
            var gen = new Pkcs5S2ParametersGenerator();
            gen.Init(PbeParametersGenerator.Pkcs5PasswordToBytes(deviceToken.ToCharArray()), new byte[0], 2048);
            var key = (KeyParameter)gen.GenerateDerivedParameters("CAMELLIA128", 128);
            byte[] iv = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            var cipher = new BufferedBlockCipher(new SicBlockCipher(new CamelliaEngine())); // SIC allows a partial last block
            cipher.Init(true, new ParametersWithIV(key, iv));
            return Convert.ToBase64String(cipher.DoFinal(Encoding.UTF8.GetBytes(url)));
        }

        /// <summary>An offline login: an 8-digit code encrypted for the user's certificate.</summary>
        public OfflineRequest BuildOffline(string uid)
        {
            var user = FindUser(uid) ?? throw new InvalidOperationException("unknown user " + uid);
            if (user.Certificate == null) throw new InvalidOperationException(uid + " has no certificate yet");
            string code = RandomNumberGenerator.GetInt32(0, 100_000_000).ToString("D8");
            using var rsa = user.Certificate.GetRSAPublicKey();
            string challenge = Convert.ToBase64String(rsa.Encrypt(Encoding.ASCII.GetBytes(code), RSAEncryptionPadding.Pkcs1));
            Write($"[offline] {user.Uid} code {code}");
            return new OfflineRequest { Qr = $"OAuth-{user.Uid}-{challenge}", Code = code };
        }

        #endregion
    }
}
