/*
 * A Xamarin.Forms Frame subclass whose constructor only calls the base constructor.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;



namespace PriteDor.Views.Custom
{
    public class MaterialFrame : Xamarin.Forms.Frame
    {
        public MaterialFrame():base()
        {        
        }
      
    }
}
