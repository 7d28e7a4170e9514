/*
 * Shows one token's details as a two-page carousel of token info and activity, and keeps two tab
 * headers in step with the carousel position. Approved and denied counts come from the activity
 * view through CountDel. Deleting runs on a thread-pool thread and moves a popup from confirm to
 * progress, then to success or error; closing the popup resets it.
 */
using System;
using System.Threading;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using PriteDor.Utils;
using PriteDor.Model;
using PriteDor;
using PriteDor.Views.Partials;

namespace PriteDor.Views
{
    public partial class TokenDetails : ContentPage
    {
        public delegate void CountHandler(int aCount, int dCount);
        public event CountHandler CountDel;

        public TokenDetails(TokenLI tkn)
        {
            InitializeComponent();
            Title = "Token Details";
            BindingContext = tkn;
            LoadTokenInformation(tkn.Id);
        }

        private void LoadTokenInformation(int id)
        {
            // The handler must be attached before ActivityInfo is built, because that constructor
            // gets the delegate value CountDel holds at that moment, and handlers added later
            // would not reach it.
            ListenForCountDelg();
            var list = new ObservableCollection<ContentView>
            {
                new TokenInfo(id),
                new ActivityInfo(id, CountDel)
            };
            // Item order sets the positions, with 0 for info and 1 for activity, which ActivateTab
            // and the tap handlers rely on.
            carouselView.ItemsSource = list;
        }

        private void ListenForCountDelg()
        {
            CountDel += (int aCount, int dCount) =>
            {
                lblApproved.Text = aCount.ToString();
                lblDenied.Text = dCount.ToString();
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void OnInfoTapped(object sender, EventArgs e)
        {
            // Already on this page, so there is nothing to restyle or scroll.
            if (carouselView.Position == 0) {
                return;
            }

            ActivateTab(0);
            carouselView.ScrollTo(0);
        }

        void OnActivityTapped(object sender, EventArgs e)
        {
            if (carouselView.Position == 1)
            {
                return;
            }

            ActivateTab(1);
            carouselView.ScrollTo(1);
        }

        /// <summary>
        /// Highlights header 0 or 1; any other position leaves both headers unhighlighted.
        /// </summary>
        private void ActivateTab(int position) {
            frInfo.BackgroundColor = position == 0 ? "MainColor".ToColor() : "PageBg".ToColor();
            lbInfoTitle.TextColor = position == 0 ? Color.White : "Lbl".ToColor();

            frAct.BackgroundColor = position == 1 ? "MainColor".ToColor() : "PageBg".ToColor();
            lbActTitle.TextColor = position == 1 ? Color.White : "Lbl".ToColor();
        }

        void OnPositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Keeps the headers in step when the user swipes instead of tapping.
            ActivateTab(e.CurrentPosition);
        }

        private void OnBackTapped(object sender, EventArgs e) {
            Navigation.PopModalAsync();
        }

        private void OnDeleteTapped(object sender, EventArgs e) {
            popUpWarningView.Show();
        }

        /// <summary>
        /// Resets the panels so the next time the popup opens it starts at the confirm step.
        /// </summary>
        private void OnClosePopup(object sender, EventArgs e) {
            popUpWarningView.Hide();

            pDelConfirm.Show();
            pDelProgress.Hide();
            pDelSuccess.Hide();
            pDelErr.Hide();
        }

        private void OnDeleteConfirmed(object sender, EventArgs e) {
            pDelConfirm.Hide();
            pDelProgress.Show();

            // The token is read here, before the work is queued, so the worker thread does not
            // touch BindingContext.
            TokenLI token = (TokenLI)BindingContext;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                bool isDeleted = App.INSTANCE.DeleteToken(token);

                // Views must be changed on the main thread, so the result is handed back there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    pDelProgress.Hide();

                    if (isDeleted)
                    {
                        pDelSuccess.Show();
                    }
                    else
                    {
                        pDelErr.Show();
                    }
                });
            });
        }
    }
}
