/*
 * Certificate holder that builds XCert from Raw and Passphrase on first read and then caches it.
 */
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using PriteDor.SDK.Helper;

namespace PriteDor.SDK.Model
{
    public class STCertificate
    {
        X509Certificate2 _xCert;
        public byte[] Raw;
        public string Passphrase;
        public X509Certificate2 XCert {
            get
            {
                // Only an empty cache triggers conversion, so a later change to Raw is ignored
                // until XCert is set to null.
                if(_xCert == null){
                    _xCert = CertHelper.ByteToX509(Raw, Passphrase);
                }

                return _xCert;
            }
            set
            {
                _xCert = value;
            }
        }

        public X509Certificate2 Certificate;
    }

}
