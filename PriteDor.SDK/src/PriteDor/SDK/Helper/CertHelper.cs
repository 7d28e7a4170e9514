/*
 * Creates RSA key pairs and PKCS#10 certificate requests, then joins the certificate issued for
 * such a request with the kept private key into a PKCS#12 bundle. CreateCsr returns the request as
 * PEM text, with the private key alongside it in CsrData. The caller must keep that key and pass
 * it to ParseCert together with the returned certificate text and a passphrase. ByteToX509 loads a
 * bundle of the kind ParseCert produces, and GenerateClientKey makes a random Base64 secret.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using PriteDor.SDK.Model;
using PriteDor.SDK.Util;
using PriteDor.SDK.Irp.Core;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using System.IO;
using Org.BouncyCastle.Crypto;
using System.Security.Cryptography.X509Certificates;
namespace PriteDor.SDK.Helper
{
    public static class CertHelper
    {
        static readonly string TAG = "CertHelper";

        /// <summary>
        /// Exportable lets the loaded private key be exported again later, as ParseCert does with
        /// Export; a wrong passphrase makes the constructor throw.
        /// </summary>
        public static X509Certificate2 ByteToX509(byte[] pkcs12, String passphrase)
        {
            return new X509Certificate2(pkcs12, passphrase, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Returns size random bytes as Base64, so the default 16 bytes give 24 characters: six
        /// groups of four, the last padded with ==.
        /// </summary>
        public static string GenerateClientKey(int size = 16)
        {
            var buff = new byte[size];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buff);
            }
            return Convert.ToBase64String(buff);
        }
        public static CsrData CreateCsr(Message msg)
        {
            // Only the first user id goes into the subject, so UserId must hold at least one entry
            // or this indexing throws.
            string uid = msg.UserId[0];

            //Generate RSA Key pair
            RsaKeyPairGenerator rsaKeyPairGenerator = new RsaKeyPairGenerator();
            // Public exponent 65537 and a 2048-bit modulus; 25 is the certainty used for the
            // generator's prime tests.
            RsaKeyGenerationParameters para = new RsaKeyGenerationParameters(BigInteger.ValueOf(65537L), new SecureRandom(), 2048, 25);
            rsaKeyPairGenerator.Init(para);
            var pair = rsaKeyPairGenerator.GenerateKeyPair();

            //X509 Name, from separate values so that a comma or another special character stays in its field
            var x509Name = new X509Name(new ArrayList { X509Name.CN, X509Name.E, X509Name.UID, X509Name.C, X509Name.O, X509Name.OU },
                new ArrayList { msg.Common_Name ?? "", msg.EmailAddress ?? "", uid, msg.Country_Code ?? "", msg.Organization ?? "", msg.Organization_Unit ?? "" });

            //Create certificate request
            var csr = new Pkcs10CertificationRequest("SHA256withRSA", x509Name, pair.Public, null, pair.Private);

            //CSR String
            var requestPemObject = new PemObject("CERTIFICATE REQUEST", csr.GetEncoded());

            //CSR String
            StringWriter strWriter = new StringWriter();
            // The writer wraps the DER request in BEGIN/END CERTIFICATE REQUEST lines around a
            // Base64 body; the StringWriter keeps its text after Close, so ToString below still
            // returns it.
            Org.BouncyCastle.OpenSsl.PemWriter writer = new Org.BouncyCastle.OpenSsl.PemWriter(strWriter);
            writer.WriteObject(requestPemObject);
            strWriter.Close();

            // The private key is never part of the PEM text and travels only inside CsrData;
            // CreatedDate uses local time in Config.CERT_DATE_FORMAT.
            var csrData = new CsrData
            {
                CsrStr = strWriter.ToString(),
                CreatedDate = DateTime.Now.ToString(Config.CERT_DATE_FORMAT),
                PrivateKey = pair.Private
            };

            return csrData;
        }

        public static STCertificate ParseCert(string usrId, string certificateStr, String passphrase, AsymmetricKeyParameter privateKey)
        {
            // Turns the CR and LF character references back into line breaks before parsing; a
            // null certificateStr throws here, before the empty check is reached.
            certificateStr = certificateStr.ReplaceLineFeedCharacters();
            if (certificateStr.IsNullOrEmpty())
            {
                Log.D(TAG, "certificate is empty: " + usrId);
                return null;
            }

            var certBytes = certificateStr.ToAsciiBytes();

            //Parser certificate
            X509CertificateParser parser = new X509CertificateParser();
            var certificate = parser.ReadCertificate(certBytes);

            // The chain holds only the issued certificate itself, with no issuer certificates.
            X509CertificateEntry[] chain = new X509CertificateEntry[1];
            chain[0] = new X509CertificateEntry(certificate);
            var subject = certificate.SubjectDN.ToString();

            //Generate output byte[] from X509Certificate and private key
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(subject + "_pr", new AsymmetricKeyEntry(privateKey), chain);
            MemoryStream stream = new MemoryStream();
            store.Save(stream, passphrase.ToCharArray(), new SecureRandom());
            var output = stream.ToArray();

            //Generate cert supporting elements
            X509Certificate2 xCert = new X509Certificate2(output, passphrase, X509KeyStorageFlags.Exportable);
            var raw = xCert.Export(X509ContentType.Pkcs12, passphrase);
            X509Certificate2 xmCert = new X509Certificate2(certBytes);

            STCertificate stCertificate = new STCertificate
            {
                XCert = xCert,
                Raw = raw,
                Passphrase = passphrase,
                Certificate = xmCert
            };
            return stCertificate;
        }
    }
}
