using PriteDor.Presentation.Model;
using PriteDor.Presentation.Util;
using PriteDor.Presentation.View.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteDor.Presentation.View
{
    /// <summary>
    /// The page STView pushes for a request: a registration (scanned or from a link), a push
    /// request or an offline request. The SDK reports back through UpdateStatus,
    /// OnRegistrationCompleted and OnChallengeDecrypted, which may be called from any thread.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationPage : ContentPage
    {
        private readonly IInteractionCallback callback;
        private AuthRequestItem authItem;
        private Action onFirstAppearing;
        private Color themeColor;
        private string logoSource;
        private bool hasError;

        public Color ThemeColor
        {
            get => themeColor;
            set
            {
                themeColor = value;
                aiProgress.Color = value;
                foreach (var button in new[] { btnApprove, btnDeny, btnClose })
                {
                    // The colour is applied whenever the button is shown, and at once if it is
                    // already visible.
                    button.Triggers.Clear();
                    var trigger = new Trigger(typeof(Button))
                    {
                        Property = IsVisibleProperty,
                        Value = true
                    };
                    trigger.EnterActions.Add(new ButtonTriggerAction { BackgroundColor = value });
                    button.Triggers.Add(trigger);
                }
            }
        }

        public string LogoSource
        {
            get => logoSource;
            set
            {
                logoSource = value;
                imgLogo.Source = value;
                imgLogo.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// Scans a QR code: the scanner is opened when this page first appears.
        /// </summary>
        public AuthenticationPage(IInteractionCallback callback)
        {
            InitializeComponent();
            this.callback = callback;
            onFirstAppearing = OpenScanner;
        }

        /// <summary>
        /// Handles a QR code's text given by a link, once the page is shown: STView sets its page
        /// only after this constructor returns, and the parsing may report errors through it.
        /// </summary>
        public AuthenticationPage(string qrData, IInteractionCallback callback) : this(callback)
        {
            onFirstAppearing = () => HandleQr(qrData);
        }

        /// <summary>
        /// Shows a push request for the user to approve or deny.
        /// </summary>
        public AuthenticationPage(AuthRequestItem authItem, IInteractionCallback callback) : this(callback)
        {
            onFirstAppearing = null;
            ShowRequest(authItem);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page appears again when the scanner is popped; only the first time counts.
            var action = onFirstAppearing;
            onFirstAppearing = null;
            action?.Invoke();
        }

        public void UpdateStatus(string msg, bool isErr = false)
        {
            RunOnMainThread(() =>
            {
                lblStatus.Text = msg;
                lblStatus.TextColor = isErr ? Color.Red : Color.Default;
                lblStatus.Show();
                if (isErr)
                {
                    hasError = true;
                    aiProgress.Hide();
                    btnApprove.Hide();
                    btnDeny.Hide();
                    btnClose.Show();
                }
            });
        }

        public void OnRegistrationCompleted()
        {
            RunOnMainThread(() => ShowDone("Registration completed"));
        }

        public void OnChallengeDecrypted(string decoded)
        {
            RunOnMainThread(() =>
            {
                if (authItem != null && authItem.IsOfflineAuth)
                {
                    // Offline: the user types this code in where the request came from.
                    lblCode.Text = decoded;
                    lblCode.Show();
                    ShowDone("Enter this code to log in");
                }
                else
                {
                    ShowDone("Approved");
                }
            });
        }

        private async void OpenScanner()
        {
            var scanner = new CustomScannerPage(ThemeColor);
            bool handled = false;
            scanner.OnHandleResult += async (result) =>
            {
                if (handled)
                {
                    return;
                }
                handled = true;
                await Navigation.PopAsync();
                HandleQr(result.Text);
            };
            scanner.OnBackPressed += () =>
            {
                handled = true;
                // Run after the back press is over: a hardware back press has the platform pop
                // the scanner itself, Cancel does not. Pop whichever of the two is still there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Navigation.NavigationStack.LastOrDefault() == scanner)
                    {
                        await Navigation.PopAsync();
                    }
                    await Close();
                });
            };
            await Navigation.PushAsync(scanner);
        }

        private void HandleQr(string qrData)
        {
            var item = callback.ParseAuthItem(qrData);
            if (item == null)
            {
                // The callback has reported why through UpdateStatus; that stays on screen.
                if (!hasError)
                {
                    UpdateStatus("Invalid QR code", true);
                }
                return;
            }

            if (item.IsOfflineAuth)
            {
                ShowRequest(item);
                return;
            }

            authItem = item;
            lblUser.Text = item.Uid;
            lblUser.Show();
            ShowProgress("Registering...");
            // The SDK talks to the server while it runs, so it is kept off the main thread.
            Task.Run(() =>
            {
                try
                {
                    callback.RequestToken(item);
                }
                catch (Exception e)
                {
                    UpdateStatus(e.Message, true);
                }
            });
        }

        private void ShowRequest(AuthRequestItem item)
        {
            authItem = item;
            lblTitle.Text = item.Title;
            lblDescription.Text = item.Description;
            lblUid.Text = item.Uid;
            lblDomain.Text = item.Domain;
            lblDate.Text = item.Date;
            lblTime.Text = item.Time;
            if (item.ExtraInfo != null)
            {
                lblPayee.Text = item.ExtraInfo.payee;
                lblAmount.Text = item.ExtraInfo.amount;
                grExtra.Show();
            }
            slRequest.Show();
            btnApprove.Show();
            btnDeny.Show();
        }

        private void ShowProgress(string msg)
        {
            lblStatus.Text = msg;
            lblStatus.TextColor = Color.Default;
            lblStatus.Show();
            aiProgress.Show();
        }

        private void ShowDone(string msg)
        {
            aiProgress.Hide();
            btnApprove.Hide();
            btnDeny.Hide();
            lblStatus.Text = msg;
            lblStatus.TextColor = Color.Default;
            lblStatus.Show();
            btnClose.Show();
        }

        private async void OnApproveClicked(object sender, EventArgs e)
        {
            btnApprove.Hide();
            btnDeny.Hide();
            ShowProgress("Approving...");
            // The device credential may be cancelled, which brings nothing back: leave a way out.
            btnClose.Show();
            try
            {
                // STView.SaveToken keeps the token id under the uid.
                string tokenId = await SecureStorage.GetAsync(authItem.Uid);
                callback.Decrypt(authItem, tokenId);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, true);
            }
        }

        private void OnDenyClicked(object sender, EventArgs e)
        {
            btnApprove.Hide();
            btnDeny.Hide();
            ShowProgress("Denying...");
            // The SDK posts the denial and waits for the answer.
            Task.Run(() =>
            {
                try
                {
                    callback.SendAuthDenyResponse();
                }
                catch (Exception ex)
                {
                    UpdateStatus(ex.Message, true);
                    return;
                }
                RunOnMainThread(() => ShowDone("Denied"));
            });
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            await Close();
        }

        private async Task Close()
        {
            if (Navigation.NavigationStack.LastOrDefault() == this)
            {
                await Navigation.PopAsync();
            }
            else if (Navigation.NavigationStack.Contains(this))
            {
                Navigation.RemovePage(this);
            }
        }

        private static void RunOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
