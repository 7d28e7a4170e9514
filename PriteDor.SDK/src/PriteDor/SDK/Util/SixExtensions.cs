/*
 * Extension helpers shared across the SDK: null-or-empty checks for strings and collections,
 * Base64 decoding, conditional actions and inserts, and dictionary lookup with a default. Also
 * here are SHA-256 hashing, ASCII conversion, mapping an AuthRequestItem to ChallengeInformation,
 * and restoring line breaks in certificate text.
 */
using PriteDor.SDK.Model;
using PriteDor.Presentation.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace PriteDor.SDK.Util
{
    static class SixExtensions
    {

        public static bool IsNullOrEmpty(this string value)
        {
            return String.IsNullOrEmpty(value);
        }

        public static bool IsNotNullNorEmpty(this string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsNotNullNorEmpty<T>(this ICollection<T> list)
        {
            return !list.IsNullOrEmpty();
        }

        /// <summary>
        /// Null or empty input is returned unchanged and invalid Base64 is logged and gives null;
        /// trailing NUL characters are trimmed, so YWJjAA== decodes to abc.
        /// </summary>
        public static string Base64Decode(this string base64EncodedData)
        {
            if (String.IsNullOrEmpty(base64EncodedData))
                return base64EncodedData;
            try
            {
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                var returnValue = Encoding.UTF8.GetString(base64EncodedBytes);
                return returnValue.TrimEnd('\0');
            }
            catch (FormatException e)
            {
                Log.E("Base64Decode-extns", e);
                return null;
            }
        }

        /// <summary>
        /// Gives null for null, empty or invalid input, logging only the invalid case.
        /// </summary>
        public static byte[] Base64DecodeToByte(this string content)
        {
            byte[] data = null;
            if (content.IsNotNullNorEmpty())
            {
                try
                {
                    data = Convert.FromBase64String(content);
                }
                catch (Exception e)
                {
                    Log.E(e);
                }
            }
            return data;
        }
        /// <summary>
        /// For a non-nullable value type the check always passes, so the action always runs.
        /// </summary>
        public static void ExIfNotNull<T>(this T o, Action<T> action)
        {
            if (o != null)
                action.Invoke(o);
        }

        /// <summary>
        /// A null collection is ignored, and duplicates are judged by Contains, which uses the
        /// type's equality.
        /// </summary>
        public static void AddIfNotPresent<T>(this ICollection<T> list, T item)
        {
            if (list != null && !list.Contains(item))
                list.Add(item);
        }

        /// <summary>
        /// A missing key and a stored null both give the empty string.
        /// </summary>
        public static string GetValue(this IDictionary<string, string> dict, string key)
        {
            dict.TryGetValue(key, out var val);
            return val ?? "";
        }

        /// <summary>
        /// Returns uppercase hex pairs joined by dashes: 95 characters for the 32-byte digest, that
        /// is 64 hex digits plus 31 dashes; null content throws.
        /// </summary>
        public static string Hash(this string content)
        {
            using (HashAlgorithm hash = SHA256.Create())
            {
                return
                BitConverter.ToString(hash
                  .ComputeHash(Encoding.UTF8.GetBytes(content)));
            }
        }

        public static string ToAsciiString(this byte[] content)
        {
            return Encoding.ASCII.GetString(content);
        }

        /// <summary>
        /// Characters outside ASCII become ? here, and ToAsciiString likewise turns bytes above 127
        /// into ?.
        /// </summary>
        public static byte[] ToAsciiBytes(this string content)
        {
            return Encoding.ASCII.GetBytes(content);
        }

        /// <summary>
        /// Title, description, time and uid come from the item; a null ExtraInfo leaves both extra
        /// fields null.
        /// </summary>
        public static ChallengeInformation ToChallengeInfo(this AuthRequestItem item, string tokenId)
        {
            
            return new ChallengeInformation
            {
                Title = item.Title,
                Description = item.Description,
                RequestedDate = item.ReqTime,
                Uid = item.Uid,
                TokenId = tokenId,
                ExtraTitle = item.ExtraInfo?.payee,
                ExtraValue = item.ExtraInfo?.amount
            };
        }



        /// <summary>
        /// Replaces the CR and LF character references, with and without the trailing semicolon.
        /// The semicolon forms go first, since otherwise &amp;#13; would become a CR followed by a
        /// stray semicolon.
        /// </summary>
        public static string ReplaceLineFeedCharacters(this string certStr)
        {
            return certStr.Replace("&#13;", "\r").Replace("&#10;", "\n").Replace("&#13", "\r").Replace("&#10", "\n");
        }
    }
}
