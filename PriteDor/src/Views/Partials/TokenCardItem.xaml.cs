/*
 * Code-behind for a XAML-defined view whose constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Views.Partials
{
	public partial class TokenCardItem : ContentView
	{
		public TokenCardItem()
		{
			InitializeComponent();
		}
	}
}
