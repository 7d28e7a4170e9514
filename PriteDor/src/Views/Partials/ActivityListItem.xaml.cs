/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Views.Partials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityListItem : ContentView
    {
        public ActivityListItem ()
		{
			// Creates the controls declared in the paired XAML markup.
			InitializeComponent ();
		}
	}
}
