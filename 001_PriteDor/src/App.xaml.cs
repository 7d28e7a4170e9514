using PriteDor.Data;
using PriteDor.Presentation;
using STPresentation;
using Xamarin.Forms;
using Constants = PriteDor.Utils.Constants;

namespace PriteDor
{
    public partial class App
    {
        public App()
        {
            InitializeComponent();
            INSTANCE = this;
            STServiceManager mgr = STServiceManager.GetInstance();
            Log.D("TAG", "in App.cs" + mgr.GetStatus);


            // A missing token status sends the user to onboarding; any other status, including
            // errors, opens the main shell.
            MainPage = mgr.GetStatus == (int)TResult.TOKEN_NOT_FOUND  ? (Page)new OnboardPage(): new AppShell();
        }
        
        protected override void OnStart()
        {
            // init database
            DBSupport.INSTANCE.Init();
        }

        public string GetFirebaseDeviceId()
        {
            // Returns an empty string until a push token has been stored under this key.
            return Xamarin.Essentials.Preferences.Get(Constants.PREF_FIREBASE_DEVICE_TOKEN, "");
        }
    }
}
