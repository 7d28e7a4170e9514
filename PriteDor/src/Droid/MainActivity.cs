/*
 * Hosts the Xamarin.Forms app on Android and routes three kinds of launch into it: a plain start,
 * a link using the app's data scheme, and an intent whose extras carry an auth request. OnCreate
 * and OnNewIntent both choose by the intent's data string. With data, the registration prefix is
 * stripped and the rest goes to HandleQr. Without data, extras holding a user id become a
 * notification passed to Authenticate. An OK result for the auth request code signals approval to
 * the app.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Content;
using PriteDor.SDK.Model;
using Xamarin.Forms;
using PriteDor.Utils;
using PriteDor.SDK;
using System.Collections.Generic;
using PriteDor.SDK.Helper;

namespace PriteDor.Droid {
    /// <summary>
    /// SingleTask means a link or notification that reaches an already running instance arrives
    /// through OnNewIntent instead of creating a second activity.
    /// </summary>
    [Activity(Label = "PriteDor",
        Icon = "@mipmap/icon",
        Theme = "@style/PriteDor",
        MainLauncher = false,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] {
            Intent.CategoryDefault,
            Intent.CategoryBrowsable
        },
        DataScheme = Config.DATASCHEME_PRITEDOR)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity {
        private static readonly string TAG = "PriteDor-MainActivity";

        // Set in OnCreate after the base call and stays null before that.
        internal static MainActivity INSTANCE { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState) {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            INSTANCE = this;

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            string redirectUrl = Intent.DataString;
            if (redirectUrl.IsNullOrEmpty()) {
                LoadApplication(new App());
                // The extras check runs after LoadApplication, so the App has been created before
                // Authenticate is called on it.
                CheckForNotification(Intent.Extras);
            } else {
                // The data is cleared from the intent before the link is passed on, so the intent
                // no longer holds it.
                Intent.SetData(null);
                LoadApplication(new App());
                HandleQrTap(redirectUrl);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) {
            // Xamarin.Essentials needs permission results forwarded here to complete its own
            // permission requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) {
            // Any other result or request code is ignored.
            if (resultCode == Result.Ok) {
                if (requestCode == STTokenManager.ST_AUTH_REQCODE) {
                    App.INSTANCE.OnAuthApproved();
                }
            }
        }
        
        protected override void OnNewIntent(Intent intent) {
            Log.D(TAG, "OnNewIntent");
            string redirectUrl = intent.DataString;
            if (redirectUrl.IsNullOrEmpty()) {
                base.OnNewIntent(intent);
                CheckForNotification(intent.Extras);
            } else {
                intent.SetData(null);
                base.OnNewIntent(intent);
                HandleQrTap(redirectUrl);
            }
        }

        private void HandleQrTap(string qrData) {
            // Replace removes every occurrence of the prefix, not only a leading one; with the
            // prefix followed by "abc", just "abc" is passed on.
            qrData = qrData.Replace(Config.URI_PRITEDOR_QR_REG, "");
            App.INSTANCE.HandleQr(qrData);
        }

        private void CheckForNotification(Bundle extras) {
            // Null extras give a null user id and a missing key gives "", so both skip
            // authentication.
            string userId = extras?.GetString("userid", "");
            if (userId.IsNotNullNorEmpty()) {
                // Any other missing key becomes an empty string.
                Dictionary<string, string> data = new Dictionary<string, string> {
                    { "challenge", extras.GetString("challenge", "") },
                    { "value", extras.GetString("value", "") },
                    { "userid", userId },
                    { "host", extras.GetString("host", "") },
                    { "peace", extras.GetString("peace", "") }
                };
                NotificationItem notification = NotificationHelper.ParseNotification("Auth Request", "Auth Request", data);
                App.INSTANCE.Authenticate(notification);
            }            
        }
    }
}
