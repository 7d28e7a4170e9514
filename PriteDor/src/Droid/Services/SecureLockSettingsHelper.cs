/*
 * Sends the user to the system screen for setting a new device lock, by starting the
 * SET_NEW_PASSWORD action from MainActivity.INSTANCE.
 */
using Android.Content;
using PriteDor.Service;

[assembly: Xamarin.Forms.Dependency(typeof(PriteDor.Droid.Services.SecureLockSettingsHelper))]

namespace PriteDor.Droid.Services
{
    public class SecureLockSettingsHelper : ISecureLockSettingsHelper
    {
        public SecureLockSettingsHelper()
        {
        }

        public void OpenSecureLockSettings()
        {
            Intent intent = new Intent("android.app.action.SET_NEW_PASSWORD");
            MainActivity.INSTANCE.StartActivity(intent);
        }
    }
}
