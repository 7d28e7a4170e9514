/*
 * Tabbed home page that passes notification authentication requests and approval events on to its
 * first tab.
 */
using Newtonsoft.Json;
using PriteDor.SDK.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : TabbedPage
    {
        public Home()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Both methods assume the first child tab is the Tokens page and delegate to it.
        /// </summary>
        internal void Authenticate(NotificationItem nItem)
        {
            (Children[0] as Tokens).Authenticate(nItem);
        }

        internal void OnAuthApproved()
        {
            (Children[0] as Tokens).OnAuthApproved();
        }
    }
}
