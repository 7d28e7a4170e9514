// Stand-in for Mono.Android's Android.App: Activity (its lifecycle is driven by Stubs.Handset as
// Android's activity manager would), Application.Context, Service, KeyguardManager, Result and the
// manifest attributes ([Activity], [Service], [IntentFilter]) the phone reads instead of a manifest.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Stubs;

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void StartActivity(Intent intent) => Handset.StartActivity(this, intent, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Handset.StartActivity(this, intent, requestCode);
        public virtual void Finish() => Handset.Finish(this);

        /// <summary>Runs at once when on the main thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Handset.IsMain) action(); else Handset.Post(action);
        }

        internal void Create(Bundle state) => OnCreate(state);
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Application : Context
    {
        /// <summary>The app's context.</summary>
        public static Context Context { get; } = new Application();
    }

    public class Service : Context
    {
    }

    public class KeyguardManager
    {
        internal const string ConfirmCredential = "android.app.action.CONFIRM_DEVICE_CREDENTIAL";

        /// <summary>A PIN, pattern or password is set, unless PRITEDOR_SCREEN_LOCK=0.</summary>
        public bool IsKeyguardSecure => Environment.GetEnvironmentVariable("PRITEDOR_SCREEN_LOCK") != "0";

        /// <summary>The lock screen's confirm-credential screen; null without a secure lock, as on Android.</summary>
        public Intent CreateConfirmDeviceCredentialIntent(string title, string description)
        {
            if (!IsKeyguardSecure) return null;
            var extras = new Bundle();
            extras.PutString("android.app.extra.TITLE", title);
            extras.PutString("android.app.extra.DESCRIPTION", description);
            return new Intent(ConfirmCredential).PutExtras(extras);
        }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }
}
