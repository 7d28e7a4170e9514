using System.Collections.Generic;
using Android;
using Android.App;
using Firebase.Messaging;
using PriteDor.SDK.Helper;
using PriteDor.Utils;
using Xamarin.Essentials;

namespace PriteDor.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PriteDorFirebaseMsgService : FirebaseMessagingService
    {
        static readonly string TAG = "PriteDorFirebaseMsgService";

        // Called when the messaging token changes; the token is stored under KEY_FIREBASE_TOKEN so
        // later code can read the latest value from preferences.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            Log.D(TAG, "firebase token refreshed: " + token);
            Xamarin.Essentials.Preferences.Set(Config.KEY_FIREBASE_TOKEN, token);
        }

        // The notification part and the data payload are both passed on; a data-only message has
        // no notification part, so it gives no title or body.
        public override void OnMessageReceived(RemoteMessage msg)
        {
            base.OnMessageReceived(msg);
            ParseNotification(msg.GetNotification(), msg.Data);
        }

        void ParseNotification(RemoteMessage.Notification n, IDictionary<string, string> dict)
        {
            // Title, body and data are turned into a request and handed to App.INSTANCE; before the
            // app exists there is no page to show it on.
            App.INSTANCE?.Authenticate(NotificationHelper.ParseNotification(n?.Title, n?.Body, dict));
        }
    }
}
