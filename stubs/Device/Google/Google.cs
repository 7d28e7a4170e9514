// Stand-in for Google Play services (Android.Gms.Common availability check, Android.Gms.Tasks.Task
// and its AsAsync extension) and Firebase (instance id with the phone's push token, messaging
// service and messages). Pushes and token changes come from Stubs.Handset.Push / NewToken.
using System;
using System.Collections.Generic;
using Stubs;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>Success unless PRITEDOR_PLAY_SERVICES=0.</summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) =>
            Environment.GetEnvironmentVariable("PRITEDOR_PLAY_SERVICES") == "0" ? ConnectionResult.ServiceMissing : ConnectionResult.Success;
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A finished Play services task.</summary>
    public class Task
    {
        internal Task(object result) => Result = result;
        public object Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static System.Threading.Tasks.Task<T> AsAsync<T>(this Android.Gms.Tasks.Task task) =>
            System.Threading.Tasks.Task.FromResult((T)task.Result);
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult
    {
        string Token { get; }
    }

    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>
        /// The task comes back already finished and holds Handset's device token, where Firebase
        /// fetches the token from its servers.
        /// </summary>
        public Android.Gms.Tasks.Task GetInstanceId() => new Android.Gms.Tasks.Task(new Result(Handset.DeviceToken));

        class Result : IInstanceIdResult
        {
            public Result(string token) => Token = token;
            public string Token { get; }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage
    {
        readonly Notification notification;

        internal RemoteMessage(Notification notification, IDictionary<string, string> data)
        {
            this.notification = notification;
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        /// <summary>The notification part; null for a data-only message.</summary>
        public Notification GetNotification() => notification;

        public class Notification
        {
            internal Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}
