using PriteDor.Presentation;
using PriteDor.Presentation.Model;
using PriteDor.Presentation.View.Helpers;
using Stubs;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace PriteDor.Tests
{
    /// <summary>
    /// The request pages as the SDK drives them through STView, on the phone stand-in: the SDK's
    /// side is played by a recording IInteractionCallback that answers as BaseManager does.
    /// </summary>
    public class AuthenticationPageTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait in this class, including the held registration in the first
        /// test.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        const string Uid = "alice@example.org";

        /// <summary>
        /// Deleted again in Dispose.
        /// </summary>
        readonly string dataDir = Directory.CreateTempSubdirectory("pritedor-").FullName;
        readonly RecordingCallback sdk = new RecordingCallback();
        readonly ContentPage home;
        readonly STView stView;

        public AuthenticationPageTests()
        {
            Handset.Reset();
            Handset.DataDir = dataDir;
            // Forms is initialised before any page exists; pages are built on the main thread and
            // Load makes the Application current.
            Forms.Init(null, null);
            home = Handset.OnMain(() => new ContentPage { Title = "Tokens" });
            Handset.Load(Handset.OnMain(() => new Application { MainPage = new NavigationPage(home) }));
            stView = new STView(home.Navigation, Color.Teal, "ic_auth_logo");
            stView.SetCallback(sdk);
        }

        public void Dispose()
        {
            Handset.Reset();
            Directory.Delete(dataDir, true);
            Assert.Empty(Handset.Crashes);
        }

        [Fact]
        public void ScannedRegistrationShowsItsStatusesAndThenAPushIsApprovedWithItsToken()
        {
            // Holds Register inside the SDK call, so the in-progress screen can be checked before
            // the token is saved; Wait gives up after Timeout if never set.
            var network = new ManualResetEventSlim();
            sdk.Parse = qr => new AuthRequestItem { Uid = Uid, Password = "hash" };
            sdk.Register = item =>
            {
                stView.UpdateStatus("Fetching user details...");
                network.Wait(Timeout);
                stView.SaveToken("cert", item.Uid, "token-1");
            };

            // OpenScanner is called on the main thread with permission already granted.
            Handset.RunOnMain(() => stView.OpenScanner(PermissionStatus.GRANTED));
            ShowCamera("c2FsdA==-YWxpY2U=");
            WaitFor("label: Fetching user details...");
            // RequestToken must come off the main thread.
            Assert.Contains(("RequestToken " + Uid, false), sdk.Calls);
            Assert.Contains("label: " + Uid, Handset.Screen());
            // No Close is offered while registration is still running.
            Assert.DoesNotContain("button: Close", Handset.Screen());

            network.Set();
            WaitFor("label: Registration completed");
            Close();

            stView.Authenticate(new AuthRequestItem
            {
                Uid = Uid,
                Title = "Payment request",
                Description = "Pay from your account",
                ExtraInfo = new ExtraPayload { payee = "Corner Shop", amount = "12.50" }
            });
            // Authenticate is called from the test thread; the page must still appear.
            WaitFor("button: Approve");
            var screen = Handset.Screen();
            foreach (var line in new[] { "image: ic_auth_logo", "label: Payment request", "label: Pay from your account",
                "label: example.org", "label: Corner Shop", "label: 12.50", "button: Deny" })
            {
                Assert.Contains(line, screen);
            }

            Assert.True(Handset.Tap("Approve"));
            // The certificate label passed to Decrypt is token-1, the one SaveToken stored during
            // registration.
            Assert.True(Handset.WaitUntil(() => sdk.Calls.Any(c => c.Call == "Decrypt " + Uid + " token-1"), Timeout));
            // The test plays the SDK handing back the decrypted challenge, which completes the
            // approval.
            stView.OnChallengeDecrypted("{'success_callback':'...'}");
            WaitFor("label: Approved");
            Close();
        }

        [Fact]
        public void DenyingAPushSendsTheDenialOffTheMainThread()
        {
            stView.Authenticate(new AuthRequestItem { Uid = Uid, Title = "Login request" });
            WaitFor("button: Deny");

            Assert.True(Handset.Tap("Deny"));
            WaitFor("label: Denied");
            // The denial must be sent off the main thread, and the Approve button goes away.
            Assert.Contains(("SendAuthDenyResponse", false), sdk.Calls);
            Assert.DoesNotContain("button: Approve", Handset.Screen());
            Close();
        }

        [Fact]
        public async Task ScannedOfflineRequestShowsTheDecodedCode()
        {
            // Maps the user to token-2 directly, so the offline flow finds a certificate label
            // with no registration.
            await Xamarin.Essentials.SecureStorage.SetAsync(Uid, "token-2");
            sdk.Parse = qr => new AuthRequestItem { IsOfflineAuth = true, Uid = Uid, Title = "Offline Login", Challenge = "c" };

            Handset.RunOnMain(() => stView.OpenScanner(PermissionStatus.GRANTED));
            ShowCamera("OAuth-" + Uid + "-c");
            WaitFor("label: Offline Login");
            Assert.True(Handset.Tap("Approve"));
            Assert.True(Handset.WaitUntil(() => sdk.Calls.Any(c => c.Call == "Decrypt " + Uid + " token-2"), Timeout));

            stView.OnChallengeDecrypted("492817");
            WaitFor("label: 492817");
            // An offline request must never start a registration.
            Assert.DoesNotContain(sdk.Calls, c => c.Call.StartsWith("RequestToken"));
            Close();
        }

        [Fact]
        public void LinkWithAQrThatParseRefusesShowsItsError()
        {
            // Reports the error through UpdateStatus and returns null, as a refused code would.
            sdk.Parse = qr =>
            {
                stView.UpdateStatus("Invalid QR code.", true);
                return null;
            };

            stView.HandleQr("not a code");
            WaitFor("label: Invalid QR code.");
            // A QR arriving by link is parsed on the main thread and causes no other SDK call.
            Assert.Equal(("ParseAuthItem not a code", true), sdk.Calls.Single());
            Close();
        }

        [Theory]
        [InlineData("Cancel")]
        [InlineData("back button")]
        public void LeavingTheScannerClosesThePage(string how)
        {
            Handset.RunOnMain(() => stView.OpenScanner(PermissionStatus.GRANTED));
            Assert.True(Handset.WaitUntil(() => Handset.TopPage is CustomScannerPage, Timeout));
            // Both ways out of the scanner must return to home without calling the SDK.
            Assert.True(how == "Cancel" ? Handset.Tap("Cancel") : Handset.Back());
            Assert.True(Handset.WaitUntil(() => Handset.TopPage == home, Timeout));
            Assert.Empty(sdk.Calls);
        }

        static void ShowCamera(string qr)
        {
            // Waits for the scanner page and for idle before scanning, so the code reaches an open
            // scanner.
            Assert.True(Handset.WaitUntil(() => Handset.TopPage is CustomScannerPage, Timeout), "no scanner on screen");
            Handset.WaitIdle();
            Assert.True(Handset.Scan(qr), "the scanner did not take the code");
        }

        static void WaitFor(string line)
        {
            if (!Handset.WaitUntil(() => Handset.Screen().Contains(line), Timeout))
            {
                Assert.Fail("'" + line + "' not shown; the screen:\n" + string.Join("\n", Handset.Screen()));
            }
        }

        // Every finished state offers Close, which takes the user back to where they were.
        void Close()
        {
            WaitFor("button: Close");
            Assert.True(Handset.Tap("Close"));
            Assert.True(Handset.WaitUntil(() => Handset.TopPage == home, Timeout));
        }

        /// <summary>
        /// Records each call with whether it came on the main thread.
        /// </summary>
        class RecordingCallback : IInteractionCallback
        {
            /// <summary>
            /// Concurrent because calls arrive from both the main thread and worker threads.
            /// </summary>
            public readonly ConcurrentQueue<(string Call, bool OnMain)> Calls = new ConcurrentQueue<(string, bool)>();
            /// <summary>
            /// Defaults parse nothing and register nothing; tests replace them with the SDK
            /// behaviour they need.
            /// </summary>
            public Func<string, AuthRequestItem> Parse = qr => null;
            public Action<AuthRequestItem> Register = item => { };

            public AuthRequestItem ParseAuthItem(string qrValue)
            {
                Record("ParseAuthItem " + qrValue);
                return Parse(qrValue);
            }

            public void RequestToken(AuthRequestItem authItem)
            {
                Record("RequestToken " + authItem.Uid);
                Register(authItem);
            }

            public void Decrypt(AuthRequestItem authItem, string certLabel) => Record("Decrypt " + authItem.Uid + " " + certLabel);

            public void SendAuthDenyResponse() => Record("SendAuthDenyResponse");

            /// <summary>
            /// IsInvokeRequired is false on the main thread, so OnMain is true for calls made
            /// there.
            /// </summary>
            void Record(string call) => Calls.Enqueue((call, !Device.IsInvokeRequired));
        }
    }
}
