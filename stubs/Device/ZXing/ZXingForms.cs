// Stand-in for ZXing.Net.Mobile.Forms: the camera scanner view and its default overlay. The camera
// is the phone's: Stubs.Handset.Scan(text) shows it a code, and the view raises OnScanResult.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }

        /// <summary>The phone's camera focuses by itself.</summary>
        public void AutoFocus() { }

        internal void RaiseScanResult(Result result)
        {
            if (IsScanning && IsAnalyzing) OnScanResult?.Invoke(result);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label(), bottom = new Label();

        public ZXingDefaultOverlay()
        {
            Children.Add(top);
            Children.Add(bottom);
        }

        public string TopText { get => top.Text; set => top.Text = value; }
        public string BottomText { get => bottom.Text; set => bottom.Text = value; }
    }
}
