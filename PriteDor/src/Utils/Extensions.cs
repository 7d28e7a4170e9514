/*
 * Static extension helpers used across the app. They cover null-or-empty checks for strings and
 * collections, Unix-millisecond time conversion, typed lookups in the current application's
 * resource dictionary, SQLite reader accessors that turn NULL into defaults, and conversions from
 * data-layer records to list items. GroupActivities takes items already in display order and
 * splits them into ActivityGroup lists, one per run of items that share a formatted day. The
 * resource helpers read Application.Current, so they can only run after the application object and
 * its resources exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using Xamarin.Forms;
using PriteDor.Model;

using Mono.Data.Sqlite;

using System.Text;
using Newtonsoft.Json;

namespace PriteDor.Utils
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullNorEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// A null list counts as empty, so callers can test a list before checking it for null.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsNotNullNorEmpty<T>(this ICollection<T> list)
        {
            return !IsNullOrEmpty(list);
        }

        /// <summary>
        /// Queue&lt;T&gt; does not implement ICollection&lt;T&gt;, so queues need their own
        /// overloads to get this check.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this Queue<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsNotNullNorEmpty<T>(this Queue<T> list)
        {
            return !IsNullOrEmpty(list);
        }

        /// <summary>
        /// FromUnixTimeMilliseconds gives a UTC instant whose DateTime has Unspecified kind.
        /// ToLocalTime treats that as UTC and shifts it into the device's time zone, so 0 becomes
        /// 1970-01-01 00:00 UTC in local time.
        /// </summary>
        public static DateTime ToDateTime(this long timestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime.ToLocalTime();
        }

        /// <summary>
        /// The DateTimeOffset constructor uses the local offset for Local or Unspecified kinds and
        /// zero for Utc, so a value made by ToDateTime converts back to the same milliseconds.
        /// </summary>
        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Sorts the caller's list in place with Pkcs12NameComparer and returns whatever comes
        /// first. An empty list throws at index 0.
        /// </summary>
        public static string GetLatestCertificate(this List<string> certs)
        {
            certs.Sort(new Pkcs12NameComparer());
            return certs[0];
        }

        public static Color ToColor(this string resourceKey)
        {
            object val;
            Xamarin.Forms.Application.Current.Resources.TryGetValue(resourceKey, out val);
            return (Color)val;
        }

        /// <summary>
        /// If the key is missing, val stays null and this returns null. ToStyle behaves the same
        /// way, while ToColor throws instead.
        /// </summary>
        public static string ToResourceValue(this string resourceKey)
        {
            object val;
            Xamarin.Forms.Application.Current.Resources.TryGetValue(resourceKey, out val);
            return (string)val;
        }

        public static Style ToStyle(this string resourceKey)
        {
            object val;
            Xamarin.Forms.Application.Current.Resources.TryGetValue(resourceKey, out val);
            return (Style)val;
        }

        #region "SQLite"

        /// <summary>
        /// A NULL column is read as "", so callers never receive null from this accessor.
        /// </summary>
        public static string GetStringVal(this SqliteDataReader r, int position)
        {
            return (!r.IsDBNull(position)) ? r.GetString(position) : "";
        }

        /// <summary>
        /// A NULL column is read as false.
        /// </summary>
        public static bool GetBoolVal(this SqliteDataReader r, int position)
        {
            return (!r.IsDBNull(position) && r.GetBoolean(position));
        }

        /// <summary>
        /// Both Insert overloads hand the record to their manager singleton with false as the
        /// second argument.
        /// </summary>
        public static void Insert(this Data.Model.TToken token)
        {
            Data.Manager.TokenManager.Instance.AddToken(token, false);
        }

        public static void Insert(this Data.Model.TActivity act)
        {
            Data.Manager.ActivityManager.Instance.AddAct(act, false);
        }

        #endregion

        #region "Others"

        /// <summary>
        /// Null or empty input comes back unchanged. Text that is not valid Base64 is logged and
        /// gives null, so callers must handle both "" and null.
        /// </summary>
        public static string Base64Decode(this string base64EncodedData)
        {
            if (string.IsNullOrEmpty(base64EncodedData))
                return base64EncodedData;

            try
            {
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                // Trailing NUL characters are stripped after decoding.
                return Encoding.UTF8.GetString(base64EncodedBytes).TrimEnd('\0');
            }
            catch (FormatException ex)
            {
                Log.E("Base64Decode-extns", ex);
                return null;
            }
        }

        public static void Show(this View view)
        {
            view.IsVisible = true;
        }

        public static void Hide(this View view)
        {
            view.IsVisible = false;
        }

        /// <summary>
        /// List&lt;T&gt; has its own ForEach instance method, which C# picks first, so this
        /// overload only runs for other enumerables.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (T item in enumerable)
                action(item);
        }

        /// <summary>
        /// The forms with ';' are replaced first. Doing the bare forms first would leave a stray
        /// ';' after each CR or LF.
        /// </summary>
        public static string ReplaceLineFeedCharacters(this string certStr)
        {
            // Turns "&#13;" and "&#10;", with or without the ';', back into CR and LF.
            return certStr.Replace("&#13;", "\r").Replace("&#10;", "\n").Replace("&#13", "\r").Replace("&#10", "\n");
        }

        /// <summary>
        /// Gives uppercase hex pairs joined by hyphens, so {0x01, 0xAB} becomes "01-AB".
        /// </summary>
        public static string ParseSerialNo(this byte[] serialNo)
        {
            return BitConverter.ToString(serialNo);
        }

        public static List<TokenLI> ToTokenLI(this List<Data.Model.TToken> tokens)
        {
            return
                tokens.Select(t => t.ToTokenLI()).ToList();
        }

        public static List<ActivityLI> ToActivityLI(this List<Data.Model.TActivity> acts)
        {
            return
                acts.Select(a => a.ToActivityLI()).ToList();
        }

        public static string GetValue(this IDictionary<string, string> dict, string key)
        {
            var value = "";
            // A missing key sets value to null, not "", because TryGetValue overwrites the initial
            // value.
            dict.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// The 32-byte SHA-256 digest of the UTF-8 bytes is written as 64 hex digits with 31
        /// hyphens, 95 characters in all.
        /// </summary>
        public static string Hash(this string content)
        {
            using (HashAlgorithm algorithm = SHA256.Create())
                return BitConverter.ToString(
                    algorithm.ComputeHash(Encoding.UTF8.GetBytes(content))
                );
        }

        public static string Find(this string[] arr, string startsWith)
        {
            // The prefix test is case-insensitive. The value is the text between the first and
            // second '=', trimmed and unquoted, so "CN = a=b" gives "a". A match with no '=' throws on [1].
            string res = Array.Find(arr, e => e.Trim().StartsWith(startsWith, StringComparison.InvariantCultureIgnoreCase)) ?? "";
            // With no matching element, Array.Find returns null, the ?? turns that into "", and ""
            // is returned.
            if (res.IsNotNullNorEmpty())
                res = res.Split('=')[1].Trim().Trim('"');

            return res;
        }

        /// <summary>
        /// Only consecutive items are merged. Items dated 1 Jan, 1 Jan, 2 Jan, 1 Jan give three
        /// groups, so callers must sort by date first.
        /// </summary>
        public static List<ActivityGroup> GroupActivities(this List<ActivityLI> acts)
        {
            var actGroup = new List<ActivityGroup>();
            var aGrp = new ActivityGroup();

            acts.ForEach(a =>
            {
                // The header uses the current culture's month abbreviation, and items compare by
                // calendar day only, ignoring the time.
                var hdrDt = a.ActDateTime.ToString("dd MMM yyyy");
                // The starting group has a null HeaderDate, so the first item always opens a new
                // group.
                if (!hdrDt.Equals(aGrp.HeaderDate))
                {
                    // This check keeps the empty starting group out of the result.
                    if (aGrp.Count > 0)
                        actGroup.Add(aGrp);

                    aGrp = new ActivityGroup() { HeaderDate = hdrDt };
                }
                aGrp.Add(a);
            });

            // Adds the final group, which the loop never closes. Empty input returns an empty
            // list.
            if (aGrp.Count > 0)
                actGroup.Add(aGrp);

            return actGroup;
        }

        public static bool DirExist(this string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// File.Exists returns false for null or invalid paths instead of throwing.
        /// </summary>
        public static bool FileExist(this string path)
        {
            return File.Exists(path);
        }

        #endregion

    }
}
