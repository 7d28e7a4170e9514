/*
 * Turns scanned QR text into an AuthRequestItem. Text that starts with the offline tag is split
 * into the user id and the Base64 challenge that ChallengeGenerator produces. Any other text is
 * read as a Base64 salt and a Base64 user id, from which a password is derived through
 * PBKDF2Sha256GetBytes. Input that fits neither form gives null.
 */
using PriteDor.SDK.Model;
using PriteDor.SDK.Util;
using PriteDor.Presentation.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace PriteDor.SDK.Helper
{
    static class QrHelper
    {
        static readonly string TAG = "QrHelper";
        internal static AuthRequestItem ParseAuthItem(string qrContent)
        {
            {
                // A null qrContent gives a count of zero, and text without any dash gives one
                // part; both end in null.
                var strSplits = qrContent?.Split('-');
                var nTotalcount = strSplits == null ? 0 : strSplits.Length;
                if (nTotalcount >= 2)
                {
                    if (strSplits[0].Equals(Config.TAG_OFFLINE_AUTH))
                    {
                        // Everything between the leading tag-dash and the last dash is the uid, so
                        // a uid may contain dashes: tag-ab-cd-XYZ gives uid ab-cd and challenge
                        // XYZ. Replace drops every occurrence of tag-dash, not only the first.
                        var authChallenge = qrContent.Remove(qrContent.LastIndexOf('-')).Replace(Config.TAG_OFFLINE_AUTH + "-", "");
                        // For tag- or tag-X, Remove leaves only the tag and Replace finds no
                        // tag-dash to drop, so the bare tag comes back and is rejected here.
                        if (authChallenge.IsNullOrEmpty() || Config.TAG_OFFLINE_AUTH.Equals(authChallenge))
                        {
                            Log.D(TAG, "Invalid offline auth code");
                            return null;
                        }
                        {
                            return new AuthRequestItem()
                            {
                                IsOfflineAuth = true,
                                Title = STSdkResource.TitleOfflineLogin,
                                Description = STSdkResource.TitleLoginReq,
                                Challenge = strSplits[nTotalcount - 1],
                                Uid = authChallenge
                            };
                        }
                    }
                    else
                    {
                        try
                        {
                            // Parts after the second are ignored. Invalid Base64 in either part
                            // ends in the catch below: FromBase64String throws, or Base64Decode
                            // returns null and GetBytes then throws.
                            var binSalt = Convert.FromBase64String(strSplits[0]);
                            var secondPart = strSplits[1].Base64Decode();
                            byte[] hashBytes = PBKDF2Sha256GetBytes(Encoding.ASCII.GetBytes(secondPart), binSalt, 64000, 32);
                            var hash = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
                            // The 32-byte key gives 64 hex characters; characters 0–23 and 40–63
                            // are kept and 24–39 dropped, leaving a 48-character password that is
                            // lowercased below.
                            hash = hash.Substring(0, 24) + hash.Substring(40, 24);
                            return new AuthRequestItem()
                            {
                                IsOfflineAuth = false,
                                Uid = secondPart,
                                Password = hash.ToLower()
                            };
                        }
                        catch (Exception e)
                        {
                            Log.E(TAG, e);
                        }
                    }

                }
                return null;
            }
        }

        /// <summary>
        /// PBKDF2 with HMAC-SHA256 as in RFC 8018: the password keys the HMAC, and dklen bytes are
        /// cut from ceil(dklen / 32) output blocks.
        /// </summary>
        internal static byte[] PBKDF2Sha256GetBytes(byte[] password, byte[] salt, int iterationCount, int dklen)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA256(password))
            {
                int hashLength = hmac.HashSize / 8;
                if ((hmac.HashSize & 7) != 0)
                    hashLength++;
                // Blocks are rounded up, so dklen 32 needs one block and dklen 40 needs two; dklen
                // 0 needs none and returns an empty array.
                int keyLength = dklen / hashLength;
                if ((long)dklen > (0xFFFFFFFFL * hashLength) || dklen < 0)
                    throw new ArgumentOutOfRangeException("dklen");
                if (dklen % hashLength != 0)
                    keyLength++;
                byte[] extendedkey = new byte[salt.Length + 4];
                Buffer.BlockCopy(salt, 0, extendedkey, 0, salt.Length);
                using (var ms = new System.IO.MemoryStream())
                {
                    for (int i = 0; i < keyLength; i++)
                    {
                        // The 1-based block index is appended to the salt big-endian, so block 1
                        // hashes the salt followed by 00 00 00 01.
                        extendedkey[salt.Length] = (byte)(((i + 1) >> 24) & 0xFF);
                        extendedkey[salt.Length + 1] = (byte)(((i + 1) >> 16) & 0xFF);
                        extendedkey[salt.Length + 2] = (byte)(((i + 1) >> 8) & 0xFF);
                        extendedkey[salt.Length + 3] = (byte)(((i + 1)) & 0xFF);
                        byte[] u = hmac.ComputeHash(extendedkey);
                        Array.Clear(extendedkey, salt.Length, 4);
                        // f starts as the first HMAC output, and each later iteration hashes the
                        // previous u and XORs it into f; iterationCount 1 therefore yields the
                        // first output alone.
                        byte[] f = u;
                        for (int j = 1; j < iterationCount; j++)
                        {
                            u = hmac.ComputeHash(u);
                            for (int k = 0; k < f.Length; k++)
                            {
                                f[k] ^= u[k];
                            }
                        }
                        ms.Write(f, 0, f.Length);
                        Array.Clear(u, 0, u.Length);
                        Array.Clear(f, 0, f.Length);
                    }
                    // Only the first dklen bytes of the joined blocks are returned; the stream and
                    // the salt buffer are zeroed before returning.
                    byte[] dk = new byte[dklen];
                    ms.Position = 0;
                    ms.Read(dk, 0, dklen);
                    ms.Position = 0;
                    for (long i = 0; i < ms.Length; i++)
                    {
                        ms.WriteByte(0);
                    }
                    Array.Clear(extendedkey, 0, extendedkey.Length);
                    return dk;
                }
            }
        }
    }
}
