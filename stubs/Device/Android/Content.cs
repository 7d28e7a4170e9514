// Stand-in for Mono.Android's Android.Content: Context (system services, package manager, assets)
// and Intent.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        public const string KeyguardService = "keyguard";
        public const string ConnectivityService = "connectivity";

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                // Each call makes a new manager, and any name but these two gives null here, even
                // one Android serves, such as "notification".
                case KeyguardService: return new KeyguardManager();
                case ConnectivityService: return new ConnectivityManager();
                default: return null;
            }
        }

        public virtual PackageManager PackageManager => new PackageManager();
        public virtual string PackageName => PackageManager.Manifest("package");
        public virtual AssetManager Assets => new AssetManager();
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent(string action) => Action = action;
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context is ignored and only the type is kept, while Android builds the component
        /// from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public Bundle Extras { get; private set; }
        public ICollection<string> Categories { get; } = new List<string>();
        /// <summary>The activity class an explicit intent names.</summary>
        internal Type Component { get; set; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtras(Bundle extras)
        {
            (Extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        /// <summary>Only a store app takes intents from outside the app: market links, when PRITEDOR_STORE_APP=1.</summary>
        public ComponentName ResolveActivity(PackageManager pm) =>
            Data?.Scheme == "market" && Environment.GetEnvironmentVariable("PRITEDOR_STORE_APP") == "1"
                ? new ComponentName("com.android.vending", "com.google.android.finsky.activities.MainActivity") : null;
    }

    public class ComponentName
    {
        public ComponentName(string pkg, string cls) { }
    }
}
