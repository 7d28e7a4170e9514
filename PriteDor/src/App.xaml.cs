/*
 * Wraps Home in the root navigation page and publishes itself as INSTANCE, so other code can reach
 * the token screen without a page reference. Notification, QR and delete calls are forwarded to
 * Home or to the Tokens page found as Home's first child. The database is set up when the app
 * starts.
 */
using PriteDor.Data;
using PriteDor.Model;
using PriteDor.SDK.Model;
using PriteDor.Utils;
using PriteDor.Views;
using Xamarin.Forms;

namespace PriteDor
{
    public partial class App
    {
        internal static App INSTANCE { get; private set; }

        public App()
        {
            InitializeComponent();
            INSTANCE = this;
            Log.D("TAG", "in App.cs");

            MainPage = new NavigationPage(new Home());
        }
        
        protected override void OnStart()
        {
            // init database
            DBSupport.INSTANCE.Init();
        }

        public string GetFirebaseDeviceId()
        {
            return Xamarin.Essentials.Preferences.Get(Config.KEY_FIREBASE_TOKEN, "");
        }

        private Home Home => (Home)((NavigationPage)MainPage).RootPage;

        /// <summary>
        /// Relies on Tokens sitting at index 0 of Home's children; any other page there makes the
        /// cast throw.
        /// </summary>
        private Tokens Tokens => (Tokens)Home.Children[0];

        internal void Authenticate(NotificationItem nItem) => Home.Authenticate(nItem);

        internal void OnAuthApproved() => Home.OnAuthApproved();

        internal void HandleQr(string qrData) => Tokens.HandleQr(qrData);

        internal bool DeleteToken(TokenLI tkn) => Tokens.DeleteToken(tkn);
    }
}
