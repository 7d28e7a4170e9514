/*
 * Opens the app's store listing. It tries the market URI in an installed store app first. If no
 * app resolves it, it opens the web listing through the Xamarin.Essentials Launcher.
 */
using System;
using Android.Content;
using Android.Net;
using PriteDor.Service;
using PriteDor.Utils;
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
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Config.URI_PLAYSTORE));
            // ResolveActivity is null when no app handles the market scheme. Starting the intent
            // then would throw ActivityNotFoundException.
            if (intent.ResolveActivity(MainActivity.INSTANCE.PackageManager) != null) {
                activity.StartActivity(intent);
            }
            else {
                Launcher.OpenAsync(new System.Uri(Config.URL_PLAYSTORE));
            }
        }
    }
}
