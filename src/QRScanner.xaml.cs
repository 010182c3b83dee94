/*
 * Reads a QR code from the live scanner or from a picked photo, then opens the web view at the
 * member scan page with the code's "pa" query value. Both paths end in redirectUrl, which ignores
 * any text that is not an absolute URI. Scanning is switched on when the page appears and off when
 * it goes away. Photos are decoded by copying their pixels into RGB bytes for ZXing's
 * MultiFormatReader.
 */
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using Android.Graphics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using ZXing;
using ZXing.Common;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Web;

namespace App2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanner : ContentPage
    {
        private MySession _mysession;

        public string uid = "";
        public string pass = "";
        public QRScanner(MySession dataService)
        {
            InitializeComponent();
            _mysession = dataService;
            try
            {
                // The handler moves to the main thread, where page changes are made, and drops a
                // result if scanning has been switched off in the meantime.
                zxing.OnScanResult += (result) =>
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (zxing.IsScanning)
                        {
                            redirectUrl(result.Text);
                        }
                    });
            }
            catch (System.Exception e)
            {
            }
        }

        private void redirectUrl(string urltext)
        {
            if (!Uri.TryCreate(urltext, UriKind.Absolute, out Uri uri))
                return;
            // If the pa parameter is missing, this gives null, so the URL ends in "uid=" with no
            // value.
            string uid = HttpUtility.ParseQueryString(uri.Query).Get("pa");
            App.Current.Properties["UID"] = uid;

            string lRedirectURl =

            _mysession.baseurl + "/root/member/scan_qr_pay.aspx?app=close&uid=" + HttpUtility.UrlEncode(uid);
            _mysession.Curenturl = lRedirectURl;
            App.Current.MainPage = (new cyWeb(_mysession));
        }
        protected override void OnAppearing()
        {
            App.Current.Properties["UID"] = null;
            base.OnAppearing();
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            base.OnDisappearing();
        }




        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            
            // The label is restored after the try block, so it returns to "Upload Image" whether
            // the pick succeeds, is cancelled or throws.
            btnimageupload.Text = "Please wait...";
            try
            {

                var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
        { DevicePlatform.Android, new[] { "image/png", "image/jpeg" } }
            });

                var options = new PickOptions();
                options.FileTypes = customFileType;

                var result = await MediaPicker.PickPhotoAsync();


                if (result != null)
                {
                    string filePath = result.FullPath;
                    // Decode returns an empty string when the reader gives no result, and
                    // redirectUrl then does nothing because that is not an absolute URI.
                    string decodedstring =   await Decode(filePath);

                    redirectUrl(decodedstring);
                }
            }
            catch (Exception ex)
            {
            }
            btnimageupload.Text = "Upload Image";
        }


        public async Task<string> Decode(string filePath)
        {
            string returnval = "";

            Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(filePath);


            // GetRgbBytes gives three bytes per pixel, so a 640x480 photo yields 921,600 bytes,
            // matching the width and height passed here.
            var luminanceSource = new RGBLuminanceSource(await GetRgbBytes(bitmap), bitmap.Width,
                        bitmap.Height);

            var binaryBitmap = new BinaryBitmap(new HybridBinarizer(luminanceSource));
            var result = new MultiFormatReader().decode(binaryBitmap);
            if (result != null)
            {
                returnval = result.Text;
            }
            return returnval;
        }

        static async Task<byte[]> GetRgbBytes(Android.Graphics.Bitmap image)
        {
            var dataStream = new System.Collections.Generic.List<byte>();
            // Rows in the outer loop and columns in the inner loop give row-major order with R, G,
            // B per pixel; alpha is dropped.
            for (var y = 0; y < image.Height; y++)
                for (var x = 0; x < image.Width; x++)
                {
                    var color = new Android.Graphics.Color(image.GetPixel(x, y));
                    dataStream.AddRange(new[] { color.R, color.G, color.B });
                }
            return dataStream.ToArray();
        }


        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Back goes to the scan page URL without a uid, inside a new NavigationPage;
                // returning true marks the press as handled.
                _mysession.Curenturl = _mysession.baseurl + "/root/member/scan_qr_pay.aspx";
                App.Current.MainPage = new NavigationPage(new cyWeb(_mysession));
                return true;
            }
            catch (System.Exception er)
            {
                return false;
            }

        }
    }
}
