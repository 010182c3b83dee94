/*
 * Shows the web portal in a WebView and steers navigation from inside it. Each page opens at the
 * session's current URL. OnNavigating checks each requested URL in lowercase, swaps the root page
 * for login, AEPS or QR screens, hands receipts and app schemes to the device, and saves the URL
 * back to the session. When the WebView has no history left, the back button uses that saved URL
 * to pick the next page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace App2
{
    /// <summary>
    /// A WebView subclass whose constructor adds nothing to the base control.
    /// </summary>
    public class CustomeWebViewControls : WebView
    {
        public CustomeWebViewControls()
        { }
    }

    [QueryProperty(nameof(IdFromURL), nameof(IdFromURL))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class cyWeb : ContentPage
    {
        /// <summary>
        /// Session passed in by the creator; starturl and baseurl are read, Curenturl is read and
        /// written.
        /// </summary>
        MySession _mysession;
        public string _pageid;
        /// <summary>
        /// Set to 1 just before this page replaces itself as root; OnNavigating then ignores all
        /// later events from this instance.
        /// </summary>
        int flag = 0;

        /// <summary>
        /// Write-only target of the matching query parameter declared on the class; the value is
        /// only stored.
        /// </summary>
        public string IdFromURL
        {
            set
            {
                _pageid = value;
            }
        }
        public cyWeb(MySession dataService)
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _mysession = dataService;

            // The session must already hold Curenturl, because the page opens that URL first.
            LoadUrl(_mysession.Curenturl);
        }
        private async void LoadUrl(string url)
        {
            try
            {
                _webview.Source = url;
            }
            catch (Exception)
            {
            }
        }
        public static string GetDomains(string url)
        {
            Uri myUri = new Uri(url);
            return myUri.Host;
        }
        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (flag == 0)
            {
                var url = e.Url;
                GetDomains(url);

                // Branches are tested in order and only the first match runs. Logout and new-login
                // pages clear the stored oauth_Login value and restart at MainPage.
                if (url.ToLower().Contains("root/logout.aspx") || url.ToLower().Contains("root/newlogin.aspx"))
                {
                    SecureStorage.SetAsync("oauth_Login", "");
                    flag = 1;
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                    return;
                }
                else if (url.ToLower().Contains("/root/memberlogin.aspx") || url.ToLower().Contains("root/member/aeps_registration2.aspx"))
                {
                    // The member login page is replaced by the session's start URL.
                    LoadUrl(_mysession.starturl);
                }
                else if (url.ToLower().Contains("root/receiptprint.aspx?e="))
                {
                    // The receipt is kept out of the WebView and opened by the device instead.
                    e.Cancel = true;
                    Task.Run(async () => await Launcher.OpenAsync(e.Url));
                }
                else if (url.ToLower().EndsWith("/root/member/aeps.aspx"))
                {
                    // EndsWith means an AEPS URL with a query string falls through to the later
                    // branches.
                    Application.Current.MainPage = new AEPSKYC(_mysession);
                    return;
                }
                else if (url.ToLower().Contains("scan_qr_pay.aspx?app=open"))
                {
                    Application.Current.MainPage = new QRScanner(_mysession);
                }
                else if (url.ToLower().Contains("cyrusrecharge.in/api/panuti2.aspx?") || url.ToLower().Contains("api.paysprint.in/pan-redirect") || url.ToLower().Contains("myutiitsl.com/"))
                {
                }
                else if(url.ToLower().StartsWith("whatsapp://") || url.ToLower().StartsWith("intent://") || url.ToLower().StartsWith("upi://") || url.ToLower().StartsWith("paytm://") || 
                    url.ToLower().StartsWith("tez://") || url.ToLower().StartsWith("sms:") || url.ToLower().StartsWith("mailto:") || url.ToLower().StartsWith("tel:") || 
                    url.ToLower().StartsWith("phonepay://"))
                {
                    try
                    {
                        // Phone, mail, SMS and payment-app schemes are cancelled here and passed
                        // to the device launcher.
                        e.Cancel = true;
                        Task.Run(async () => await Launcher.OpenAsync(e.Url));
                    }
                    catch (Exception)
                    {
                    }
                }
                
                // Every URL that gets past the logout and AEPS branches is recorded, even those
                // cancelled and handed to the device. OnBackButtonPressed and the next cyWeb rely on
                // this value.
                _mysession.Curenturl = url;
            }
        }

        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // After each load, every anchor gets target _self, so new-window links stay in this
            // WebView and pass through OnNavigating.
            _webview.EvaluateJavaScriptAsync(@"(function() {
            var links = document.getElementsByTagName('a');
            for (var i = 0; i < links.length; i++)
            {
                links[i].setAttribute('target', '_self');
            }
        })()");
        }
        /// <summary>
        /// Returning true marks the press as handled; the saved URL is used only when there is no
        /// history.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_webview.CanGoBack)
            {
                _webview.GoBack();
                return true;
            }
            else
            {
                var backurl = _mysession.Curenturl.ToLower();
                // Forgot-password and registration pages return to MainPage; the registration test
                // needs the full baseurl prefix.
                if (backurl.Contains("root/member/forgotpassword.aspx"))
                {
                    flag = 1;
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                    return true;
                }
                else if (backurl.Contains(_mysession.baseurl.ToLower() + "/registration.aspx"))
                {
                    flag = 1;
                    Application.Current.MainPage = new NavigationPage(new MainPage());
                    return true;
                }
                else if (backurl.Contains("root/member/services.aspx"))
                {
                    flag = 1;
                    // Curenturl is left unchanged, so the new page reloads the same services URL.
                    Application.Current.MainPage = new NavigationPage(new cyWeb(_mysession));
                    return true;
                }
                else if (backurl.Contains("root/member/scan_qr_pay.aspx?app=close"))
                {
                    flag = 1;
                    // The QR pages chain: app=close leads to app=apppage, and a back press there
                    // with no history opens services.aspx.
                    _mysession.Curenturl = _mysession.baseurl + "/root/member/scan_qr_pay.aspx?app=apppage";
                    Application.Current.MainPage = new NavigationPage(new cyWeb(_mysession));
                    return true;
                }
                else if (backurl.Contains("root/member/scan_qr_pay.aspx?app=apppage"))
                {
                    flag = 1;
                    _mysession.Curenturl = _mysession.baseurl + "/root/member/services.aspx";
                    Application.Current.MainPage = new NavigationPage(new cyWeb(_mysession));
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }
        private void OnBack(object sender, EventArgs args)
        {
            // Steps the WebView back one page in its history.
            _webview.GoBack();
        }

    }
}
