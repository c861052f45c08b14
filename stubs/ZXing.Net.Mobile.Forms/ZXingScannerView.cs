// Stand-in for the ZXing.Net.Mobile.Forms package: the camera scanner view; the host delivers a scanned code with RaiseScanResult while IsScanning.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);
        public event ScanResultDelegate OnScanResult;
        public bool IsScanning { get; set; }

        public void RaiseScanResult(Result result)
        {
            if (IsScanning) OnScanResult?.Invoke(result);
        }
    }
}
