// Stand-in for Mono.Android's Android.OS: Bundle (string extras and saved state) and Build.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public void PutString(string key, string value) => values[key] = value;
        public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }
    }

    /// <summary>Device information; the app only imports it (using static).</summary>
    public static class Build
    {
    }
}
