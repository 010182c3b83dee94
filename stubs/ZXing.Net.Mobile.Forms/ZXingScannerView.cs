// Stand-in for ZXing.Net.Mobile.Forms (not served): the camera's scanner view and its overlay.
// No camera here: the phone stand-in's `scan TEXT` command hands the view a code that holds TEXT.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public event Action<Result> OnScanResult;

        public bool IsScanning { get; set; }

        public void SendScanResult(Result result) => OnScanResult?.Invoke(result);
    }

    public class ZXingDefaultOverlay : View
    {
        public string TopText { get; set; }

        public string BottomText { get; set; }
    }
}
