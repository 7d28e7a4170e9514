/*
 * Gives the Android package's version name from the package manager, and a display form prefixed
 * with "v ". The assembly attribute registers it as the Xamarin.Forms dependency behind
 * IAppVersionHelper.
 */
using PriteDor.Service;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PriteDor.Droid.Services.AppVersionHelper))]

namespace PriteDor.Droid.Services
{
    public class AppVersionHelper : IAppVersionHelper
    {
        public AppVersionHelper()
        {
        }

        public string GetDisplayVersion()
        {
            return "v " + GetVersion();
        }

        public string GetVersion()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
