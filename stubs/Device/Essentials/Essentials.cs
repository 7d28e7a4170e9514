// Stand-in for Xamarin.Essentials (Preferences, SecureStorage, Launcher, Platform, FileSystem). Values are kept
// in JSON files in the phone's data folder, so they last from one start of the app to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly Store store = new Store("preferences.json");

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;
        public static int Get(string key, int defaultValue) => int.TryParse(store.Get(key), out var v) ? v : defaultValue;
        public static void Set(string key, string value) => store.Set(key, value);
        public static void Set(string key, int value) => store.Set(key, value.ToString());
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are written to a plain JSON file, unlike Xamarin.Essentials, which encrypts them
        /// with a key from the Android keystore.
        /// </summary>
        static readonly Store store = new Store("secure_storage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));
        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            store.Set(key, value);
            return Task.CompletedTask;
        }
        /// <summary>True only when the key was there.</summary>
        public static bool Remove(string key) => store.Remove(key);
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            // Only records the link with Handset; nothing is opened, whereas the real Launcher
            // hands the link to another app.
            Handset.Record("open " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        /// <summary>The app's private data folder: the phone's data folder.</summary>
        public static string AppDataDirectory => Handset.DataDir;
    }

    public static class Platform
    {
        /// <summary>
        /// Empty: the real Init keeps the activity for later Essentials calls, while here nothing
        /// is kept.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    // A string dictionary in a JSON file under Handset.DataDir, read and written under one lock.
    class Store
    {
        static readonly object gate = new object();
        readonly string name;

        public Store(string name) => this.name = name;

        string Path => System.IO.Path.Combine(Handset.DataDir, name);

        Dictionary<string, string> Load() => File.Exists(Path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();

        void Save(Dictionary<string, string> values) => File.WriteAllText(Path, JsonSerializer.Serialize(values));

        public string Get(string key) { lock (gate) return key != null && Load().TryGetValue(key, out var v) ? v : null; }

        public void Set(string key, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                var values = Load();
                if (value == null) values.Remove(key); else values[key] = value;
                Save(values);
            }
        }

        public bool Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (key == null || !values.Remove(key)) return false;
                Save(values);
                return true;
            }
        }

    }
}
