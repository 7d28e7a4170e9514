using System;
using Android.Content;
using Android.Net;
using PriteDor.Service;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PriteDor.Droid.Services.RatingHelper))]

namespace PriteDor.Droid.Services
{
    public class RatingHelper : IRatingHelper
    {
        public RatingHelper()
        {
        }

        public void OpenAppStore()
        {
            var activity = MainActivity.INSTANCE;
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.lormetia.pritedor"));
            if (intent.ResolveActivity(MainActivity.INSTANCE.PackageManager) != null) {
                activity.StartActivity(intent);
            }
            else {
                Launcher.OpenAsync(new System.Uri("https://play.google.com/store/apps/details?id=com.lormetia.pritedor"));
            }
        }
    }
}
