/*
 * Decides whether this Android device may use the app. Google Play services must be available and
 * the keyguard must be secure. When the device fails, DeviceStatus carries the reason for the
 * failure. Both checks go through MainActivity.INSTANCE, so that activity must exist before this
 * is called.
 */
using Android.Content;
using Android.Gms.Common;
using Android.Widget;
using PriteDor.Service;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PriteDor.Droid.Services.DeviceElegibilityChecker))]

namespace PriteDor.Droid.Services
{
    public class DeviceElegibilityChecker : IDeviceElegibilityChecker
    {
        public DeviceElegibilityChecker()
        {
        }

        public DeviceStatus IsDeviceElegible()
        {
            DeviceStatus checker = new DeviceStatus();
            var activity = MainActivity.INSTANCE;
            var playServices  = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(activity) == ConnectionResult.Success;
            var deviceLock = ((Android.App.KeyguardManager)activity.GetSystemService(Android.Content.Context.KeyguardService)).IsKeyguardSecure;
            checker.IsElegible = playServices && deviceLock;
            if (!checker.IsElegible) {
                // If both checks fail, PLAY_SERVICES is reported. SECURE_LOCK is chosen only when
                // Play services passed.
                checker.ErrorType = playServices ? DeviceErr.SECURE_LOCK : DeviceErr.PLAY_SERVICES;
            }
            return checker;
        }
    }
}
