/*
 * Holds a CSR string, its creation date as text, and a BouncyCastle private key.
 */
using Org.BouncyCastle.Crypto;

namespace PriteDor.SDK.Model
{
    public class CsrData
    {
        public string CsrStr;
        public string CreatedDate;
        public AsymmetricKeyParameter PrivateKey;
    }
}
