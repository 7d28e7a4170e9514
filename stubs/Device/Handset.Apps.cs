// Stand-in for Android's activity manager and system apps: starts the app's activities as Android
// does (from the [Activity]/[IntentFilter] attributes instead of a manifest), the lock screen's
// credential prompt, Firebase delivering pushes and tokens to the app's messaging service, and the
// phone's push token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Firebase.Messaging;

namespace Stubs
{
    public static partial class Handset
    {
        static readonly List<Activity> activities = new List<Activity>();
        static Activity formsActivity; // the activity whose LoadApplication shows the app
        static (Activity Asker, int RequestCode)? credential;

        /// <summary>The running activities, the top one last.</summary>
        public static IReadOnlyList<Activity> Activities => OnMain(() => activities.ToList());

        /// <summary>Starts the app's [Activity(MainLauncher = true)] class (a notification tap passes the push data as extras).</summary>
        public static Activity Launch(Assembly app, Bundle extras = null)
        {
            var type = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no launcher activity in " + app.GetName().Name);
            var intent = new Intent(Intent.ActionMain) { Component = type }.AddCategory(Intent.CategoryLauncher);
            if (extras != null) intent.PutExtras(extras);
            return OnMain(() => Deliver(intent, type));
        }

        /// <summary>A browser link: a VIEW intent delivered to the activity whose [IntentFilter] takes its scheme; null (recorded in Outside) if none.</summary>
        public static Activity OpenLink(Assembly app, string uri)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable);
            var type = Resolve(app, intent);
            if (type == null) { Record(("intent " + intent.Action + " " + uri).TrimEnd()); return null; }
            return OnMain(() => Deliver(intent, type));
        }

        // The app's activity whose intent filter takes the intent's action and data scheme.
        static Type Resolve(Assembly app, Intent intent) =>
            intent.Component ?? app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && f.DataScheme == intent.Data?.Scheme));

        // Activity.StartActivity(ForResult): app activities start after the current main-thread work;
        // the credential prompt waits for AnswerCredential; anything else leaves the app.
        internal static void StartActivity(Activity from, Intent intent, int? requestCode)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            if (intent.Action == KeyguardManager.ConfirmCredential && requestCode != null)
            {
                lock (activities) credential = (from, requestCode.Value);
                Record("prompt " + intent.Extras?.GetString("android.app.extra.TITLE") + ": " + intent.Extras?.GetString("android.app.extra.DESCRIPTION"));
                return;
            }
            var type = Resolve(from.GetType().Assembly, intent);
            if (type == null) Record(("intent " + intent.Action + " " + intent.DataString).TrimEnd());
            else Post(() => Deliver(intent, type));
        }

        static Activity Deliver(Intent intent, Type type)
        {
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
            var running = activities.LastOrDefault(a => a.GetType() == type);
            try
            {
                if (running != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance))
                {
                    foreach (var above in activities.Skip(activities.IndexOf(running) + 1).Reverse().ToList()) Finish(above);
                    running.NewIntent(intent);
                    return running;
                }
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                activities.Add(activity);
                activity.Create(null);
                return activity;
            }
            catch (Exception e) { Crash(e); return running; }
        }

        internal static void Finish(Activity activity)
        {
            RunOnMain(() => { if (activities.Remove(activity) && activity == formsActivity) QueueRefresh(); });
        }

        static bool FinishTop()
        {
            if (activities.Count == 0) return false;
            activities[activities.Count - 1].Finish();
            return true;
        }

        static void ResetApps()
        {
            activities.Clear();
            formsActivity = null;
            lock (activities) credential = null;
        }

        /// <summary>The lock screen asks for the device credential (see Outside's "prompt" line).</summary>
        public static bool CredentialPending { get { lock (activities) return credential != null; } }

        /// <summary>The user confirms or cancels the credential prompt: the activity that asked gets OnActivityResult on the main thread. False if none was pending.</summary>
        public static bool AnswerCredential(bool confirm)
        {
            (Activity Asker, int RequestCode) asked;
            lock (activities)
            {
                if (credential == null) return false;
                asked = credential.Value;
                credential = null;
            }
            RunOnMain(() =>
            {
                try { asked.Asker.ActivityResult(asked.RequestCode, confirm ? Result.Ok : Result.Canceled, null); }
                catch (Exception e) { Crash(e); }
            });
            return true;
        }

        /// <summary>The phone's push (FCM) token: made once and kept in DataDir.</summary>
        public static string DeviceToken
        {
            get
            {
                lock (activities)
                {
                    var file = Path.Combine(DataDir, "device_token.txt");
                    if (!File.Exists(file))
                        File.WriteAllText(file, Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_'));
                    return File.ReadAllText(file).Trim();
                }
            }
            private set { lock (activities) File.WriteAllText(Path.Combine(DataDir, "device_token.txt"), value); }
        }

        /// <summary>Firebase delivers a push: the app's messaging service gets OnMessageReceived on a worker thread (returns when it is done);
        /// while the app isn't running, a notification goes to the tray instead (see the "notification" line in Outside).</summary>
        public static void Push(Assembly app, string title, string body, IDictionary<string, string> data)
        {
            if (title != null && Activities.Count == 0) { Record("notification " + title + ": " + body); return; }
            var notification = title == null && body == null ? null : new RemoteMessage.Notification(title, body);
            ToService(app, s => s.OnMessageReceived(new RemoteMessage(notification, new Dictionary<string, string>(data ?? new Dictionary<string, string>()))));
        }

        /// <summary>Firebase gives the phone a new push token: kept as DeviceToken and passed to the service's OnNewToken on a worker thread.</summary>
        public static void NewToken(Assembly app, string token)
        {
            DeviceToken = token;
            ToService(app, s => s.OnNewToken(token));
        }

        static void ToService(Assembly app, Action<FirebaseMessagingService> call)
        {
            var type = app.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
                && t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))
                ?? throw new InvalidOperationException("no messaging service in " + app.GetName().Name);
            Task.Run(() =>
            {
                try { call((FirebaseMessagingService)Activator.CreateInstance(type)); }
                catch (Exception e) { Crash(e); }
            }).Wait();
        }
    }
}
