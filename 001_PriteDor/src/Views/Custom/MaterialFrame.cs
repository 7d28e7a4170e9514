using Android.Content;
using Android.Util;
using Android.Views;
using Xamarin.Forms.Platform.Android;

using AView = Android.Views.View;


namespace PriteDor.Views.Custom
{
    /// <summary>
    /// Adds no members, so it behaves exactly like Xamarin.Forms.Frame.
    /// </summary>
    public class MaterialFrame : Xamarin.Forms.Frame
    {
        /// <summary>
        /// Parameterless constructor, needed for XAML instantiation.
        /// </summary>
        public MaterialFrame():base()
        {        
        }
      
    }
}
