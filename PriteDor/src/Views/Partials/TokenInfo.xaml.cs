/*
 * Partial view that loads one token record by row id from the shared token manager and shows it
 * through data binding.
 */
using PriteDor.Data.Manager;
using PriteDor.Data.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Views.Partials {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TokenInfo : ContentView {
		public TokenInfo(int id) {
            InitializeComponent ();
            TToken item = TokenManager.Instance.GetTokenByRowId(id);
            // The XAML bindings set up by InitializeComponent read their values from this record.
            BindingContext = item;
		}
	}
}
