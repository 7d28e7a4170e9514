/*
 * Decrypts a Base64 ciphertext with Camellia in counter (SIC) mode and returns the plaintext as
 * UTF-8 text. The 128-bit key is derived from the key string with PBKDF2 (PKCS#5 scheme 2), and
 * the IV is fixed. Any failure, such as bad Base64, is logged and yields null.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities;
using PriteDor.SDK.Util;

namespace PriteDor.SDK.Helper
{
    class DenyUrlDecryptionHelper
    {
        internal string Decrypt(string challenge, string key)
        {
            try
            {
                var encryptedBytes = Convert.FromBase64String(challenge);

                int cipherBlockSize = 16;
                BufferedBlockCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new CamelliaEngine()));
                Pkcs5S2ParametersGenerator gen = new Pkcs5S2ParametersGenerator();
                // Whoever produced the ciphertext must have derived its key from the same string
                // with this same salt and 2048 iterations, or the output is unreadable.
                gen.Init(Pkcs5S2ParametersGenerator.Pkcs5PasswordToBytes(key.ToCharArray()), new byte[0], 2048);
                KeyParameter baseKey = (KeyParameter)gen.GenerateDerivedParameters("CAMELLIA128", 16 * 8);
                byte[] IV = new byte[cipherBlockSize];
                // The IV is always the bytes 0 through 15, so every ciphertext is read from the
                // same counter start.
                for (int i = 0; i < 16; i++)
                {
                    IV[i] = (byte)i;
                }

                ParametersWithIV keyWithIV = new ParametersWithIV(baseKey, IV);
                cipher.Reset();
                cipher.Init(false, keyWithIV);
                byte[] outData = new byte[cipher.GetOutputSize(encryptedBytes.Length)];
                int count = cipher.ProcessBytes(encryptedBytes, outData, 0);
                // ProcessBytes writes the whole blocks and DoFinal the trailing partial block, so
                // count ends equal to the ciphertext length, with no padding to strip.
                count += cipher.DoFinal(outData, count);
                byte[] outData2 = Arrays.CopyOfRange(outData, 0, count);
                return System.Text.Encoding.UTF8.GetString(outData2);
            }
            catch (Exception e)
            {
                Log.E(e);
            }
            return null;
        }
    }
}
