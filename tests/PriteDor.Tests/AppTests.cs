using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Android.OS;
using IrpServer;
using PriteDor.Data.Manager;
using PriteDor.Data.Model;
using PriteDor.Utils;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace PriteDor.Tests
{
    /// <summary>
    /// The app as the phone runs it, from its launcher activity on a fresh data folder, against the
    /// registration server stand-in started once in this process.
    /// </summary>
    public class AppTests : IDisposable
    {
        static readonly Assembly App = typeof(PriteDor.App).Assembly;
        /// <summary>
        /// Upper bound for Shows and ConfirmCredential; a wait that runs out fails the assertion
        /// instead of hanging.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Started on first use of Server, so tests that never touch it, such as the validity
        /// theory, start no server; every later test reuses the same instance.
        /// </summary>
        static readonly Lazy<RegistrationServer> server = new Lazy<RegistrationServer>(() =>
        {
            var s = RegistrationServer.Start();
            // The server outlives each test instance, so it is disposed only when the process
            // exits.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => s.Dispose(); // drops the trust in its CA
            return s;
        });
        static RegistrationServer Server => server.Value;
        /// <summary>
        /// Default user for Register and the user every Push is built for.
        /// </summary>
        const string Uid = "alice@example.test";

        // No test may reach the SDK's public fallback resolvers.
        static AppTests() => Environment.SetEnvironmentVariable("PRITEDOR_DNS_FALLBACK", "127.0.0.1");

        /// <summary>
        /// Reset comes before DataDir is set, so a test starts on an empty folder that no earlier
        /// test wrote to.
        /// </summary>
        public AppTests()
        {
            Handset.Reset();
            Handset.DataDir = Directory.CreateTempSubdirectory("pritedor-").FullName;
        }

        public void Dispose()
        {
            // These are the settings tests turn on; clearing them keeps one test's toggles from
            // reaching the next, since all tests share this process. The DNS fallback variable is
            // left alone because the static constructor sets it once for all tests.
            foreach (var setting in new[] { "PRITEDOR_SCREEN_LOCK", "PRITEDOR_PLAY_SERVICES", "PRITEDOR_STORE_APP", "PRITEDOR_NETWORK" })
                Environment.SetEnvironmentVariable(setting, null);
            // Waiting first lets work queued by the last step finish, so a crash it causes is
            // counted before Crashes is checked.
            Handset.WaitIdle();
            Assert.Empty(Handset.Crashes);
        }

        /// <summary>
        /// Lines are joined with newlines so checks such as "label: Email Address\nlabel: ..." can
        /// require two labels to sit next to each other.
        /// </summary>
        static string ScreenText() => string.Join("\n", Handset.Screen());

        /// <summary>
        /// Polls the whole screen text until it contains the given text or Timeout passes; the
        /// failure message carries the current screen.
        /// </summary>
        static void Shows(string text) =>
            Assert.True(Handset.WaitUntil(() => ScreenText().Contains(text), Timeout), $"no \"{text}\" on screen:\n{ScreenText()}");

        static void Tap(string text)
        {
            // Tapping only once the app is idle keeps the tap from landing on a screen that is
            // still changing; Tap returns false when no element shows the text.
            Handset.WaitIdle();
            Assert.True(Handset.Tap(text), $"nothing shows \"{text}\":\n{ScreenText()}");
        }

        static void Start()
        {
            Handset.Launch(App);
            // The SCAN label marks the home page as loaded.
            Shows("label: SCAN");
        }

        static void Scan(string qr)
        {
            Tap("SCAN");
            Shows("label: Hold your phone up to the QR code");
            // Handset.Scan returns false when no scanner is open, so this also proves the prompt
            // belonged to a live scanner.
            Assert.True(Handset.Scan(qr));
        }

        static void Register(string uid = Uid, string name = "Alice Example", string org = "PriteDor Test")
        {
            // AddUser returns the registration QR text for the user; the row check after Close
            // proves the token reached the token list.
            Scan(Server.AddUser(uid, name, org));
            Shows("label: Registration completed");
            Tap("Close");
            Shows("row: " + uid);
        }

        static void ConfirmCredential(bool confirm = true)
        {
            // Waits for the prompt before answering; false plays the user cancelling it.
            Assert.True(Handset.WaitUntil(() => Handset.CredentialPending, Timeout), "no credential prompt");
            Assert.True(Handset.AnswerCredential(confirm));
        }

        static PushRequest Push(bool payment)
        {
            // The returned PushRequest carries TransId, which tests use to read the server's
            // recorded outcome.
            var push = Server.BuildPush(Uid, payment);
            Handset.Push(App, push.Title, push.Body, push.Data);
            Shows("button: Approve");
            return push;
        }

        [Fact]
        public void StartShowsTheTabsAndThePlaceholderAndFetchesThePushToken()
        {
            Start();
            Shows("label: Click to Add token");
            Assert.Contains("tabs: Tokens* | Settings", Handset.Screen());
            // The push token fetched at start must be stored under FIREBASE_DEVICE_TOKEN, and the
            // database version must be 3.
            Assert.Equal(Handset.DeviceToken, Preferences.Get("FIREBASE_DEVICE_TOKEN", ""));
            Assert.Equal(3, Preferences.Get("DB_VERSION", -1));
        }

        [Fact]
        public void WithoutASecureLockScreenTheFatalErrorOpensTheLockSettings()
        {
            // "0" stands for a phone with no secure lock screen; the app must stop at its fatal
            // error and never reach the home page.
            Environment.SetEnvironmentVariable("PRITEDOR_SCREEN_LOCK", "0");
            Handset.Launch(App);
            Shows("label: A secure lock screen isn't set up.");
            Tap("Open Settings");
            Assert.Contains("intent android.app.action.SET_NEW_PASSWORD", Handset.Outside);
            Assert.DoesNotContain("label: SCAN", Handset.Screen());
        }

        [Fact]
        public void WithoutPlayServicesTheFatalErrorOffersNoSettings()
        {
            Environment.SetEnvironmentVariable("PRITEDOR_PLAY_SERVICES", "0");
            Handset.Launch(App);
            // Unlike the lock-screen case, this error has no Open Settings button.
            Shows("label: Google Play services are not available");
            Assert.DoesNotContain("button: Open Settings", Handset.Screen());
        }

        [Fact]
        public void ScanningARegistrationQrKeepsTheTokenAcrossRestarts()
        {
            Start();
            Register();
            // SecureStorage maps the user id to the token id, and the token id to a non-empty
            // secret.
            var tokenId = SecureStorage.GetAsync(Uid).Result;
            Assert.False(string.IsNullOrEmpty(SecureStorage.GetAsync(tokenId).Result));
            // The server must have received this handset's push token during registration.
            Assert.Equal(Handset.DeviceToken, Server.DeviceToken(Uid));
            Assert.Equal(tokenId, TokenManager.Instance.GetAllByOrder().Single().tokenId);

            // A name and organisation containing commas must be stored unchanged.
            Register("bob@example.test", "Doe, Bob", "Example, Inc.");
            var bob = TokenManager.Instance.GetTokenByTokenId(SecureStorage.GetAsync("bob@example.test").Result);
            Assert.Equal(("Doe, Bob", "Example, Inc."), (bob.name, bob.org));
            // With no active network only the fallback resolvers are asked.
            Environment.SetEnvironmentVariable("PRITEDOR_NETWORK", "0");
            Register("carol@example.test");

            // After the handset is reset the app is launched again, and the first token's row must
            // come back from stored data.
            Handset.Reset();
            Start();
            Shows("row: " + Uid);
        }

        [Fact]
        public void RegistrationErrorsStayOnTheRequestPage()
        {
            Start();
            Scan("not a registration code");
            Shows("label: Invalid QR code.");
            Tap("Close");

            // A registration QR is a Base64 salt, a dash and the Base64 of the user id; here the
            // user id is one the server was never given.
            var salt = Convert.ToBase64String(new byte[16]);
            Scan(salt + "-" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("bob@nowhere.test")));
            Shows("label: Unable to connect to the server.");
            Tap("Close");

            var qr = Server.AddUser("carol@example.test", "Carol");
            // Keeps the server's QR from its dash on and puts the other salt in front, so the
            // server cannot complete the request and stores no device token for carol.
            Scan(salt + qr.Substring(qr.IndexOf('-')));
            Shows("label: The server could not complete the request.");
            Assert.Null(Server.DeviceToken("carol@example.test"));
            Tap("Close");

            // A server whose certificate the phone does not trust gets no password.
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Without the CA in the current user's root store the TLS handshake fails; the
                // finally block adds it back from its raw bytes so later tests still trust the
                // server even if this one fails.
                store.Remove(Server.CaCertificate);
                try
                {
                    Scan(Server.AddUser("dave@example.test", "Dave"));
                    Shows("label: Unable to establish a secure connection with the server.");
                }
                finally { store.Add(X509CertificateLoader.LoadCertificate(Server.CaCertificate.RawData)); }
            }
            // The server log must show no successful password exchange for dave.
            Assert.DoesNotContain(Server.Log, l => l.Contains("UPA -> success: dave@example.test"));
        }

        [Fact]
        public void ABrowserLinkRegistersOnColdStartAndWhileRunning()
        {
            Start();
            // Resetting after the first launch makes the link open the app from a cold start; the
            // second link then arrives while the app runs.
            Handset.Reset();
            Handset.OpenLink(App, "pritedor://" + Server.AddUser(Uid, "Alice Example"));
            Shows("label: Registration completed");
            Tap("Close");
            Shows("row: " + Uid);

            Handset.OpenLink(App, "pritedor://" + Server.AddUser("bob@example.test", "Bob"));
            Shows("label: Registration completed");
            Tap("Close");
            Shows("row: bob@example.test");
        }

        [Fact]
        public void ApprovingAPaymentRequestPostsTheAckAndRecordsItAsApproved()
        {
            Start();
            Register();
            var push = Push(payment: true);
            // The payee is shown before approving; approval needs the credential prompt, and the
            // server then records "allow".
            Shows("label: Example Shop");
            Tap("Approve");
            ConfirmCredential();
            Shows("label: Approved");
            Assert.Equal("allow", Server.Outcome(push.TransId));

            Tap("Close");
            Tap(Uid);
            Tap("ACTIVITY");
            // The activity row lists the title, amount with currency and payee, and the APPROVED
            // label must be directly followed by a label "1".
            Shows("row: Payment request | 49.90 EUR | Example Shop");
            Assert.Contains("label: APPROVED\nlabel: 1", ScreenText());
        }

        [Fact]
        public void DenyingARequestPostsTheDenyUrlAndRecordsItAsDenied()
        {
            Start();
            Register();
            var push = Push(payment: false);
            // Denying asks for no credential, and the activity is still recorded, with approved
            // false.
            Tap("Deny");
            Shows("label: Denied");
            Assert.Equal("deny", Server.Outcome(push.TransId));
            var token = TokenManager.Instance.GetAllByOrder().Single();
            Assert.False(ActivityManager.Instance.GetActivitiesForToken(token.id).Single().approved);

            // A data-only push, with no notification part
            Tap("Close");
            push = Server.BuildPush(Uid, false);
            // Null title and body leave only the data part, which must still open the request.
            Handset.Push(App, null, null, push.Data);
            Tap("Deny");
            Shows("label: Denied");
            Assert.Equal("deny", Server.Outcome(push.TransId));
        }

        [Fact]
        public void ApprovalsThatCannotGoAheadSendNothing()
        {
            Start();
            Register();
            var push = Push(payment: false);
            Tap("Approve");
            // Cancelling the credential prompt must neither post an outcome nor record an
            // activity.
            ConfirmCredential(false);
            Handset.WaitIdle();
            Assert.Null(Server.Outcome(push.TransId));
            Assert.Empty(ActivityManager.Instance.GetActivitiesForToken(TokenManager.Instance.GetAllByOrder().Single().id));
            Tap("Close");

            // The screen lock was removed after registering.
            Environment.SetEnvironmentVariable("PRITEDOR_SCREEN_LOCK", "0");
            push = Push(payment: false);
            Tap("Approve");
            Shows("label: Secure lock screen isn't set up.");
            Assert.False(Handset.CredentialPending);
            // Cleared here so the registration below runs with a lock screen again.
            Environment.SetEnvironmentVariable("PRITEDOR_SCREEN_LOCK", null);
            Tap("Close");

            // A push sent for the token that registering again replaced.
            var stale = Server.BuildPush(Uid, false);
            Register();
            Handset.Push(App, stale.Title, stale.Body, stale.Data);
            Tap("Approve");
            ConfirmCredential();
            Shows("label: Unable to decrypt the request.");
            Assert.Null(Server.Outcome(stale.TransId));
        }

        [Fact]
        public void TappingAPushInTheTrayOpensItsRequestOnColdStart()
        {
            Start();
            Register();
            // Reset makes the launch below a cold start; the push data goes in as launch extras,
            // as when the tray notification is tapped.
            Handset.Reset();
            var push = Server.BuildPush(Uid, false);
            var extras = new Bundle();
            foreach (var kv in push.Data) extras.PutString(kv.Key, kv.Value);
            Handset.Launch(App, extras);
            Shows("label: Auth Request");
            Tap("Approve");
            ConfirmCredential();
            Shows("label: Approved");
            Assert.Equal("allow", Server.Outcome(push.TransId));
        }

        [Fact]
        public void AnOfflineQrShowsTheDecryptedCode()
        {
            Start();
            Register();
            // The offline QR is scanned from the home page; after approving, the code the server
            // built must appear as a label.
            var offline = Server.BuildOffline(Uid);
            Scan(offline.Qr);
            Shows("button: Approve");
            Tap("Approve");
            ConfirmCredential();
            Shows("label: " + offline.Code);
        }

        [Fact]
        public void TokenDetailsShowTheCertificateAndNoActivitiesYet()
        {
            Start();
            Register();
            Tap(Uid);
            Shows("label: Alice Example");
            var screen = ScreenText();
            Assert.Contains("label: Email Address\nlabel: " + Uid, screen);
            Assert.Contains("label: Organization\nlabel: PriteDor Test\n", screen);
            // Validity is expected one year from now, formatted as month abbreviation, two-digit
            // day and four-digit year.
            Assert.Contains("label: Valid To\nlabel: " + DateTime.Now.AddYears(1).ToString("MMM dd, yyyy"), screen);
            Tap("ACTIVITY");
            Shows("label: No activities yet!");
            Tap("ic_back");
            Shows("row: " + Uid);
        }

        [Fact]
        public void DeletingATokenRemovesItAndItsActivities()
        {
            Start();
            Register();
            var token = TokenManager.Instance.GetAllByOrder().Single();
            // An activity is inserted directly so the delete can be shown to remove activities
            // along with the token.
            new TActivity(token.id, "Login request", "Sign in", DateTime.Now, ACTIVITY_TYPE.LOGIN, true, "").Insert();
            Tap(Uid);
            Tap("ic_delete");
            Tap("Yes");
            Shows("label: Token has been successfully deleted form this device.");
            Tap("Close");
            Shows("label: Click to Add token");
            // Both SecureStorage entries, user id to token id and token id to secret, must be
            // gone.
            Assert.Null(SecureStorage.GetAsync(token.tokenId).Result);
            Assert.Null(SecureStorage.GetAsync(Uid).Result);
            Assert.Empty(TokenManager.Instance.GetAllByOrder());
            Assert.Empty(ActivityManager.Instance.GetActivitiesForToken(token.id));
        }

        [Fact]
        public void AFailedDeleteShowsTheErrorPanelAndKeepsTheToken()
        {
            Start();
            Register();
            // Removing the secret stored under the token id makes the later delete fail.
            SecureStorage.Remove(SecureStorage.GetAsync(Uid).Result);
            Tap(Uid);
            Tap("ic_delete");
            Tap("Yes");
            Shows("label: Unexpected error has occured while deleting the token.");
            // The failed delete must leave the token in the list.
            Assert.Single(TokenManager.Instance.GetAllByOrder());
        }

        [Fact]
        public void SettingsShowTheVersionAndOpenTheStoreAndPolicyPages()
        {
            Start();
            Tap("ic_settings");
            // Outside records each page or intent the app hands to the phone, in order.
            Shows("label: v 1.0");
            Tap("Rate the App");
            Tap("Privacy Policy");
            Tap("Terms of Service");
            // Rate the App, tapped before this, opens the web store page; Provide Feedback, tapped
            // after, gives a market VIEW intent.
            Environment.SetEnvironmentVariable("PRITEDOR_STORE_APP", "1");
            Tap("Provide Feedback");
            Handset.WaitIdle();
            Assert.Equal(new[]
            {
                "open https://play.google.com/store/apps/details?id=com.lormetia.pritedor",
                "open https://tokenvendor.example/privacy-policy/",
                "open https://tokenvendor.example/terms-of-service/",
                "intent android.intent.action.VIEW market://details?id=com.lormetia.pritedor"
            }, Handset.Outside);
        }

        [Fact]
        public void ARefreshedPushTokenIsStored()
        {
            Start();
            // Plays the push service issuing a new token while the app runs.
            Handset.NewToken(App, "refreshed-token");
            Assert.Equal("refreshed-token", Preferences.Get("FIREBASE_DEVICE_TOKEN", ""));
        }

        [Theory]
        [InlineData(100, "TokenValid")]
        [InlineData(10, "TokenRenew")]
        [InlineData(-1, "TokenExpired")]
        public void ValidityFollowsTheRenewalPeriod(int daysLeft, string colour)
        {
            // Needs no handset: for daysLeft 10, validTo is a Unix timestamp ten days ahead and
            // CalculateValidity must give "TokenRenew"; 100 days gives "TokenValid" and one day
            // past gives "TokenExpired".
            var token = new TToken { validTo = DateTime.Now.AddDays(daysLeft).ToUnixTimestamp() };
            token.CalculateValidity();
            Assert.Equal(colour, token.validity);
        }
    }
}
