/*
 * Shows the registered tokens and receives the ITokenCallbacks of a lazily built STTokenManager.
 * At construction, a pool thread checks device eligibility, fetches a Firebase token if none is
 * stored, reads saved tokens, and then swaps placeholders on the main thread. When a token is
 * generated, its certificate's subject and issuer are parsed into a TToken, which is stored, read
 * back and appended to the list. Authentication results become TActivity records. tokenList backs
 * the list view and is only changed inside main-thread callbacks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Firebase.Iid;
using PriteDor.Data.Manager;
using PriteDor.Data.Model;
using PriteDor.Droid;
using PriteDor.Model;
using PriteDor.SDK;
using PriteDor.SDK.Model;
using PriteDor.Service;
using PriteDor.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using static PriteDor.Utils.Extensions;
using TToken = PriteDor.Data.Model.TToken;
using PriteDor.Presentation;

namespace PriteDor.Views
{
    public partial class Tokens: ITokenCallbacks
    {
        private readonly ObservableCollection<TokenLI> tokenList = new ObservableCollection<TokenLI>();
        private static readonly string TAG = "Tokens";
        // A comma and an optional space, unless inside a quoted value such as O="Example, Inc.".
        private const string SUBJECT_SEPARATOR = ", ?(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)";
        /// <summary>
        /// Set by HandleQr, cleared when the scanner is opened from the button and after each
        /// generated token; only OnTokenGenerated reads it.
        /// </summary>
        private bool isRegFromMobBrowser = false;
        PriteDor.SDK.STTokenManager _stTokenManager;

        /// <summary>
        /// Built on first access and then cached. The Firebase device ID is read once at that
        /// moment, so a value that LoadTokens stores later never reaches a manager that already
        /// exists.
        /// </summary>
        private STTokenManager STTokenManager
        {
            get
            {
                if (_stTokenManager == null)
                {
                    STView stView = new STView(Navigation,  PriteDor.Utils.Extensions.ToColor("MainColor"), "ic_auth_logo");
                    _stTokenManager = new STTokenManager(MainActivity.INSTANCE, App.INSTANCE.GetFirebaseDeviceId(), stView, this);
                }

                return _stTokenManager;
            }
        }
        public Tokens()
        {
            InitializeComponent();
            Title = "Tokens";
            BindingContext = this;
            lvTokens.ItemsSource = tokenList;
            LoadTokens();
        }

        /// <summary>
        /// Approved and failed authentications both become activity records, differing only in the
        /// approved flag.
        /// </summary>
        public void OnAuthenticated(ChallengeInformation cInfo)
        {
            AddActivity(cInfo, true);
        }


        public void OnAuthenticationFailed(ChallengeInformation cInfo, string reason)
        {
            Log.D(TAG, "OnAuthenticationFailed - " + reason);
            AddActivity(cInfo, false);
        }

        public void OnError(string reason, Exception e = null)
        {
            Log.D(TAG, reason);
        }

        /// <summary>
        /// The insert runs on a pool thread, so this returns before the row appears. The flag is
        /// reset on every platform so that the next registration starts unflagged.
        /// </summary>
        public void OnTokenGenerated(string tokenIdentifier, string uid, X509Certificate2 cert)
        {
            InsertRegisteredToken(tokenIdentifier, uid, cert);

            // FOR BROWSER SIDE REGISTRATION
            if (Device.RuntimePlatform == Device.iOS && isRegFromMobBrowser)
            {
                // Only on iOS after a QR-started registration: after the delay, a link is opened
                // once; returning false stops the timer from repeating.
                Device.StartTimer(TimeSpan.FromMilliseconds(4000), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Launcher.OpenAsync(new Uri("https://live.dashboard.example/dash"));
                    });
                    return false;
                });
            }
            isRegFromMobBrowser = false;
        }

        void OnAddNewTokenTapped(object sender, EventArgs e)
        {
            isRegFromMobBrowser = false;
            STTokenManager.OpenScanner();
        }

        void OnSettingsTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Settings());
        }

        void OnTokenItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            // Clears the highlight the tap left, so the row does not stay selected after the
            // details page closes.
            if (sender is ListView listView) listView.SelectedItem = null;

            TokenLI tkn = e.Item as TokenLI;
            Navigation.PushModalAsync(new TokenDetails(tkn));
        }
        private void OpenSecureSetting(object sender, EventArgs e)
        {
            DependencyService.Get<ISecureLockSettingsHelper>().OpenSecureLockSettings();
        }

        /// <summary>
        /// Before handing the notification to the manager, closes an open TokenDetails modal, or
        /// else a Settings page on top. Only one page is popped, and the pop is not awaited.
        /// </summary>
        internal void Authenticate(NotificationItem nItem)
        {
            Device.InvokeOnMainThreadAsync(() =>
            {
                if (Navigation.ModalStack.LastOrDefault() is TokenDetails)
                {
                    Navigation.PopModalAsync();
                }
                else if (Navigation.NavigationStack.LastOrDefault() is Settings)
                {
                    Navigation.PopAsync();
                }
                STTokenManager.Authenticate(nItem);
            });
        }

        internal void HandleQr(string qrData)
        {
            // Marks the registration as QR-started before the manager runs, so OnTokenGenerated
            // can see the flag.
            isRegFromMobBrowser = true;
            STTokenManager.HandleQr(qrData);
        }

        internal void OnAuthApproved()
        {
            STTokenManager.OnAuthApproved();
        }

        internal bool DeleteToken(TokenLI tkn)
        {
            // Local token rows and their activities are removed only when the manager reports
            // success, and that result is returned. The list update is queued to the main thread,
            // so the row may still be visible when this returns.
            bool deleted = STTokenManager.RemoveToken(tkn.Uid);
            if (deleted)
            {
                TokenManager.Instance.RemoveToken(tkn.Id);
                ActivityManager.Instance.RemoveActivitiesForToken(tkn.Id);

                Device.BeginInvokeOnMainThread(()=>{
                // Finds the row by Id instead of by reference. If nothing matches, Remove(null)
                // leaves the collection unchanged.
                TokenLI tki = tokenList.Where(t => t.Id == tkn.Id).FirstOrDefault();
                tokenList.Remove(tki);
                // Removing the last row brings back the empty placeholder.
                if (tokenList.Count <= 0)
                {
                    slEmptyPlaceholder.Show();
                    lvTokens.Hide();
                }   });
            }

            return deleted;
        }

        private void LoadTokens()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                // An ineligible device stops here, before the Firebase and database work. A
                // SECURE_LOCK error also shows a button to open the lock settings; any other error
                // shows the Play Services message.
                DeviceStatus deviceStatus = DependencyService.Get<IDeviceElegibilityChecker>().IsDeviceElegible();
                if (!deviceStatus.IsElegible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Show The fatal error Placeholder
                        slInitializing.Hide();
                        slFatalError.Show();
                        if (deviceStatus.ErrorType == DeviceErr.SECURE_LOCK)
                        {
                            lblFatal.Text = SixResources.ErrNoSecureLock;
                            btnOpenSecSetting.Show();
                        }
                        else
                        {
                            lblFatal.Text = SixResources.ErrNoPlayService;
                        }
                    });
                    return;
                }

                if (App.INSTANCE.GetFirebaseDeviceId().IsNullOrEmpty())
                {
                    // Blocks this pool thread until Firebase answers; a null result stores a null
                    // token.
                    IInstanceIdResult idResult = FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>().Result;
                    Preferences.Set(Config.KEY_FIREBASE_TOKEN, idResult?.Token);
                    Log.D(TAG, "fetched fb token");
                }

                var dbItems = TokenManager.Instance.GetAllByOrder();
                Device.BeginInvokeOnMainThread(() =>
                {
                    slInitializing.Hide();
                    // The scan button appears once loading succeeds, whether or not tokens exist;
                    // the fatal path above never shows it.
                    frScanBtn.Show();
                    if (dbItems.IsNullOrEmpty())
                    {
                        slEmptyPlaceholder.Show();
                        lvTokens.Hide();
                    }
                    else
                    {
                        slEmptyPlaceholder.Hide();
                        lvTokens.Show();
                        dbItems.ForEach(t => tokenList.Add(t.ToTokenLI()));
                    }
                });
            });
        }
        private void InsertRegisteredToken(string tokenIdentifier, string uid, X509Certificate2 cert)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Subject fields are split on commas with or without a following space, so "C=X,
                // O=Y" and "C=X,O=Y" both give separate parts; a comma in a quoted value stays.
                var subject = Regex.Split(cert.Subject, SUBJECT_SEPARATOR);
                // Any null returned by Find becomes an empty string, so the stored token never
                // holds null for these fields.
                string country = subject?.Find(Config.CERT_COUNTRY) ?? "";
                string org = subject?.Find(Config.CERT_ORG) ?? "";
                string certUid = subject?.Find(Config.CERT_UID) ?? "";

                // The false argument reads the subject's name, and the true argument below reads
                // the issuer's.
                var name = cert.GetNameInfo(X509NameType.SimpleName, false);
                var email = cert.GetNameInfo(X509NameType.EmailName, false);

                var issuer = Regex.Split(cert.Issuer, SUBJECT_SEPARATOR);
                string issuerOrg = issuer?.Find(Config.CERT_ORG) ?? "";
                string issuerOrgUnit = issuer?.Find(Config.CERT_ORG_UNIT) ?? "";
                string issuerCountry = issuer?.Find(Config.CERT_COUNTRY) ?? "";

                var issuerName = cert.GetNameInfo(X509NameType.SimpleName, true);

                TToken tkn = new TToken()
                {
                    uid = uid,
                    certUid = certUid,
                    tokenId = tokenIdentifier,
                    renewalPeriod = Config.RENEW_PERIOD,
                    canRevoke = false,

                    name = name,
                    country = country,
                    org = org,
                    email = email,
                    iCountry = issuerCountry,
                    iOrg = issuerOrg,
                    iOrgUnit = issuerOrgUnit,
                    iName = issuerName,

                    validFrom = cert.NotBefore.ToUnixTimestamp(),
                    validTo = cert.NotAfter.ToUnixTimestamp()
                };

                tkn.Insert();
                // Read back by tokenId, so the validity is computed on, and the list shows, the
                // stored record rather than the local object.
                tkn = TokenManager.Instance.GetTokenByTokenId(tkn.tokenId);
                tkn.CalculateValidity();

                Device.InvokeOnMainThreadAsync(() =>
                {
                    // An empty list before this add means this is the first token, so the
                    // placeholder is swapped for the list.
                    if (tokenList.Count == 0)
                    {
                        slEmptyPlaceholder.Hide();
                        lvTokens.Show();
                    }
                    tokenList.Add(tkn.ToTokenLI());
                });
            });
        }

        /// <summary>
        /// Does nothing for an unknown TokenId. A non-empty ExtraValue makes a PAYMENT using
        /// ExtraTitle, or Description if ExtraTitle is empty. Otherwise it is a LOGIN with
        /// Description. For example, ExtraValue "10" with an empty ExtraTitle gives PAYMENT with
        /// the description.
        /// </summary>
        private void AddActivity(ChallengeInformation cInfo, bool approved)
        {
            TToken tkn = TokenManager.Instance.GetTokenByTokenId(cInfo.TokenId);
            if (tkn == null) return;
            ACTIVITY_TYPE type;
            string msg;
            if (cInfo.ExtraValue.IsNotNullNorEmpty())
            {
                type = ACTIVITY_TYPE.PAYMENT;
                msg = cInfo.ExtraTitle.IsNotNullNorEmpty() ? cInfo.ExtraTitle : cInfo.Description;
            }
            else
            {
                type = ACTIVITY_TYPE.LOGIN;
                msg = cInfo.Description;
            }
            // A null ExtraValue is stored as an empty string.
            new TActivity(tkn.id, cInfo.Title, msg, cInfo.RequestedDate, type, approved, cInfo.ExtraValue ?? "").Insert();
        }
    }
}
