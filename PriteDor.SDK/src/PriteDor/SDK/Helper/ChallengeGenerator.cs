/*
 * Builds an offline-login challenge of the form tag-uid-Base64, the layout QrHelper.ParseAuthItem
 * splits apart. The Base64 part is a random decimal number encrypted with the RSA public key taken
 * from the given certificate text.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using PriteDor.SDK.Util;

namespace PriteDor.SDK.Helper
{
    static class ChallengeGenerator
    {
        internal static string GenOfflineChallenge(string certificate, string uid)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            X509Certificate2 x509Cert = new X509Certificate2(Encoding.ASCII.GetBytes(certificate));

            byte[] inputRandom = new byte[8];

            //inputRandom
            rng.GetBytes(inputRandom);
            // Only the first four of the eight random bytes form the number, and D8 pads it to at
            // least eight digits: 1234 becomes 00001234, while the maximum 4294967295 keeps ten.
            uint uRandomValue = BitConverter.ToUInt32(inputRandom, 0);
            String strRandom = String.Format("{0:D8}", uRandomValue);

            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)x509Cert.PublicKey.Key;
            // false selects PKCS#1 v1.5 padding rather than OAEP.
            var encrypt = csp.Encrypt(Encoding.ASCII.GetBytes(strRandom), false);
            var challengeResp = Convert.ToBase64String(encrypt);
            return Config.TAG_OFFLINE_AUTH + "-" + uid + "-" + challengeResp;
        }
    }
}
