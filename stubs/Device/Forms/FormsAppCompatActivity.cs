// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a
// Xamarin.Forms app. LoadApplication makes the app current, starts it and shows its MainPage.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null) throw new System.ArgumentNullException(nameof(application));
            Stubs.Handset.ShowApp(application, this);
        }
    }
}
