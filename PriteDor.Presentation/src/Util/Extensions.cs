/*
 * Small view helpers that toggle visibility, start or stop spinners along with it, and restore
 * line breaks in encoded certificate text.
 */
using System;
using Xamarin.Forms;

namespace PriteDor.Presentation.Util
{
    static class Extensions
    {
        public static void Show(this Xamarin.Forms.View view)
        {
            view.IsVisible = true;
        }

        public static void Hide(this Xamarin.Forms.View view)
        {
            view.IsVisible = false;
        }
        /// <summary>
        /// The compiler picks this overload over the View one when the static type is
        /// ActivityIndicator, so the spinner animates only while it is shown.
        /// </summary>
        public static void Show(this ActivityIndicator view)
        {
            view.IsVisible = true;
            view.IsRunning = true;
        }

        public static void Hide(this ActivityIndicator view)
        {
            view.IsVisible = false;
            view.IsRunning = false;
        }

        public static string ReplaceLineFeedCharacters(this String certStr)
        {
            // Turns "&#13;" and "&#10;", with or without the ';', back into CR and LF; a null string throws.
            return certStr.Replace("&#13;", "\r").Replace("&#10;", "\n").Replace("&#13", "\r").Replace("&#10", "\n");
        }
    }
}
