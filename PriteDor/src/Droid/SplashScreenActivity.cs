/*
 * Launcher activity shown with the splash theme, which immediately starts MainActivity and closes
 * itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace PriteDor.Droid
{
	[Activity(Label = "PriteDor", Icon = "@mipmap/icon", Theme = "@style/PriteDor.Splash", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class SplashScreenActivity : Activity
	{
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Intent launchIntent = new Intent(this, typeof(MainActivity));
            // The launch intent's extras are copied so that data it carried still reaches
            // MainActivity.
            if (Intent.Extras != null) {
                launchIntent.PutExtras(Intent.Extras);
            }
            StartActivity(launchIntent);
            // Finishing removes the splash from the back stack, so pressing back never returns to
            // it.
            Finish();
        }
	}
}
