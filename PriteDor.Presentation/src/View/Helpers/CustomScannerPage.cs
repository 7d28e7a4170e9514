/*
 * Full-screen QR scanner page: a ZXing camera view under the default overlay, with Torch and
 * Cancel buttons in the bottom corners. The camera scans only while the page is shown, since
 * scanning is switched on when the page appears and off when it disappears. The first decoded
 * result stops analysis and refocusing, then goes to OnHandleResult on the main thread. Cancel and
 * the hardware back button both go through OnBackButtonPressed, which stops refocusing and raises
 * OnBackPressed. The continueAF flag is shared by the scan handler, the back path and the refocus
 * timer.
 */
using System;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace PriteDor.Presentation.View.Helpers
{
    public class CustomScannerPage : ContentPage
    {
        ZXingScannerView zxing;
        ZXingDefaultOverlay overlay;
        /// <summary>
        /// Keeps the refocus timer alive. Nothing sets it back to true after it is cleared, so
        /// refocusing does not restart if the page appears again.
        /// </summary>
        bool continueAF;
        public event ScanBackHandler OnBackPressed;
        public event ScanResultHandler OnHandleResult;

        public CustomScannerPage(Color themeColor)
        {
            continueAF = true;
            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Scan results may arrive off the UI thread, so the view and subscribers are only
            // touched inside BeginInvokeOnMainThread.
            zxing.OnScanResult += (result) =>
            {
                continueAF = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    zxing.IsAnalyzing = false;

                    // Stop analysis until we navigate away so we don't keep reading barcodes
                    OnHandleResult?.Invoke(result);
                });
            };

            overlay = new ZXingDefaultOverlay
            {
                TopText = "Hold your phone up to the QR code",
                BottomText = "Scanning will happen automatically",
            };

            var layout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var torchButton = new Button
            {
                WidthRequest = 100,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Text = "Torch",
                BackgroundColor = themeColor,
                TextColor = Color.White,
                Command = new Command(() => {
                    zxing.IsTorchOn = !zxing.IsTorchOn;
                })
            };

            var cancelButton = new Button
            {
                WidthRequest = 100,
                HeightRequest = 50,

                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Text = "Cancel",
                BackgroundColor = themeColor,
                TextColor = Color.White,
                Command = new Command(() => {
                    OnBackButtonPressed();
                })
            };

            // Grid children with no row or column all share one cell, so they stack in this order:
            // the camera at the back, the overlay over it, and the buttons on top, placed by their
            // alignment.
            layout.Children.Add(zxing);
            layout.Children.Add(overlay);
            layout.Children.Add(cancelButton);
            layout.Children.Add(torchButton);

            // Refocuses every three seconds while the camera runs; returning false from the
            // callback ends the timer, so it lives until a scan or back press clears continueAF,
            // or the page is popped (which clears its Parent).
            Device.StartTimer(TimeSpan.FromSeconds(3),() => {
                if (zxing.IsScanning)
                {
                    zxing.AutoFocus();
                }
                return continueAF && Parent != null;
            });

            Content = layout;
        }

        protected override bool OnBackButtonPressed()
        {
            continueAF = false;
            // OnBackPressed is raised after the base handling, and the method returns whatever the
            // base decided.
            var backHandled = base.OnBackButtonPressed();
            OnBackPressed?.Invoke();
            return backHandled;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            base.OnDisappearing();
        }
        public delegate void ScanBackHandler();
        public delegate void ScanResultHandler(Result result);
    }
}
