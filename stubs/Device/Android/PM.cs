// Stand-in for Mono.Android's Android.Content.PM (package manager reading the app's
// AndroidManifest.xml in Stubs.Handset.AppDir, manifest enums) and Android.Content.Res.AssetManager
// (the app's Assets folder in AppDir).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Stubs;

namespace Android.Content.PM
{
    public class PackageManager
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>An attribute of the manifest's root element ("package", "versionName", ...).</summary>
        internal static string Manifest(string name)
        {
            var root = XDocument.Load(Path.Combine(Handset.AppDir, "AndroidManifest.xml")).Root;
            return (string)(root.Attribute(name) ?? root.Attribute(android + name));
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Manifest("package")) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { VersionName = Manifest("versionName") };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        static string Full(string path) => Path.Combine(Handset.AppDir, "Assets", path);

        /// <summary>The names of the files and folders in an assets folder (none when it is missing).</summary>
        public string[] List(string path) => Directory.Exists(Full(path))
            ? Directory.GetFileSystemEntries(Full(path)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
            : new string[0];

        public Stream Open(string fileName) => File.OpenRead(Full(fileName));
    }
}
