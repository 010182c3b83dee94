/*
 * Checks a member's AEPS KYC status against a remote endpoint and shows one of three views: an
 * embedded web view, an OTP send and verify form followed by biometric KYC, or a ready panel. Each
 * request builds a payload object carrying apiid and merchantkey, serializes it to JSON, posts it
 * to _mysession.aepsurl through APIController, and branches on the response's "statuscode" ("TXN"
 * or "ERR"). Most calls first need _lc to succeed, so that _mysession.longlat holds a
 * comma-separated pair whose two parts are passed in reverse order. The OTP steps share state
 * through lblprimaryKeyId and lblencodeFPTxnId, which the send call fills and the resend, verify
 * and biometric calls read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using App2.Controller;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AEPSKYC : ContentPage
    {
        /// <summary>
        /// Sent in every request payload built on this page, together with apiid.
        /// </summary>
        private string merchantkey = "YOUR_MERCHANT_KEY";
        /// <summary>
        /// Awaited with the session before the requests; only a true result lets the code go on to
        /// read _mysession.longlat.
        /// </summary>
        public _location _lc = new _location();
        private string apiid = "YOUR_API_ID";
        private MySession _mysession = new MySession();
        private string returnURL = "";
        
        /// <summary>
        /// checkKYCStatus is async void, so the constructor returns before the status call finishes
        /// and the page fills in once the response arrives.
        /// </summary>
        public AEPSKYC(MySession _my)
        {
            InitializeComponent();
            _mysession = _my;
            checkKYCStatus();
        }
        /// <summary>
        /// Wraps the given url in a page whose single borderless iframe fills the whole viewport;
        /// the url is concatenated into the src attribute as it is.
        /// </summary>
        string Loadhtmlpage(string url)
        {
            return "<html>\r\n<head>\r\n    <title>test</title>\r\n<style>\r\n    body{\r\n        margin: 0;\r\n    }\r\n    iframe{\r\n        display: block; \r\n        height: 100vh;  \r\n        width: 100vw;  \r\n        border: none;\r\n        background: lightyellow; \r\n    }\r\n</style>    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\r\n</head>\r\n<body>\r\n    <iframe src=\"" + url + "\"></iframe>\r\n</body>\r\n</html>";


        }
        public HtmlWebViewSource mySource { get; set; }


        /// <summary>
        /// Status "0" shows the message and loads Redirect_Url into the web view, "2" shows the OTP
        /// form and loads the bank list, and "1" shows the ready panel. A missing JSON field makes
        /// ToString throw on null, and that exception, like any other, ends up in the alert at the
        /// bottom.
        /// </summary>
        public async void checkKYCStatus()
        {
          
            try
            {
                if (await _lc.GetCurrentLocationAsync(_mysession))
                {
                    // With no comma in longlat the array has one element, so longlat[1] throws
                    // IndexOutOfRangeException, which the outer catch shows as an alert.
                    var longlat = _mysession.longlat.Split(',');
                    txtmemberid.Text = _mysession.memberid;
                    // The return URL ends with "/root/member/aeps.aspx?isapp=true", the same text
                    // OnNavigating looks for to send the user back to cyWeb.
                    var aepskyc = new checkforAEPSkyc(apiid, merchantkey, "AEPS", _mysession.baseurl + "/root/member/aeps.aspx?isapp=true", _mysession.memberid, longlat[1], longlat[0]);
                    string responsetext = await APIController.CallAPI_POSTMethod(_mysession.aepsurl, JsonConvert.SerializeObject(aepskyc));
                    var jobb = JObject.Parse(responsetext);
                    if (jobb["statuscode"].ToString() == "TXN")
                    {
                        var msg = jobb["data"]["statusmessage"].ToString();
                        var status = jobb["data"]["status"].ToString();
                        // The three status checks are separate ifs, but since status is a single
                        // value at most one of them runs; any other value changes nothing on
                        // screen.
                        if (status =="0")
                        {
                            await DisplayAlert("Alert", msg, "OK");
                            _webview.IsVisible = true;
                            var url = jobb["data"]["Redirect_Url"].ToString();
                            // The string converts implicitly to a URL web view source; an
                            // exception here is swallowed and leaves the web view visible.
                            try
                            {
                                _webview.Source = url;
                            }catch(Exception)
                            {

                            }
                        }
                        if (status == "2")
                        {
                            await DisplayAlert("Alert", msg, "OK");
                            lblMemberid.Text = "MemberId: " + _mysession.memberid;
                            lblOutletid.Text = "OutLetId: " + _mysession.memberid;
                            lblKYCStatus.Text = "KYC Status: " + msg;
                            _webview.IsVisible = false;
                            frmKYCSENDOTP.IsVisible = true;
                            // Awaited after the form is shown so the picker fills in place; an
                            // exception thrown inside bind_banklist reaches the outer catch.
                            await bind_banklist();
                        }
                        if (status =="1")
                        {
                            _webview.IsVisible = false;
                            frmredyforAEPS.IsVisible = true;
                            lblMemberid2.Text = "MemberId: " + _mysession.memberid;
                            lblOutletid2.Text = "OutLetId: " + _mysession.memberid;
                            lblKYCStatus2.Text = "KYC Status: " + msg;
                        }
                    }
                    // An "ERR" response with a null data field returns with no message.
                    if (jobb["statuscode"].ToString() == "ERR")
                    {
                        if (jobb["data"] != null)
                        {
                            await DisplayAlert("Alert",jobb["data"].ToString(), "OK");
                            return;
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Alert","Location not enabled", "OK");
                }
            }catch(Exception ex)
            {
                await DisplayAlert("Alert",ex.Message, "OK");
            }
        }
            


        /// <summary>
        /// Encodes the UTF-8 bytes as Base64, e.g. "abc" becomes "YWJj"; a null argument throws
        /// from GetBytes.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// The "?isapp=true" test must come first, because that URL also contains
        /// "/root/member/aeps.aspx" and would otherwise reload this page instead of going to cyWeb.
        /// The URL is lowercased first, so ".../Root/Member/AEPS.aspx?isApp=true" matches the first
        /// branch. The navigation isn't cancelled; the main page is simply replaced.
        /// </summary>
        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url;
            if (url.ToLower().Contains("/root/member/aeps.aspx?isapp=true"))
            {
                Application.Current.MainPage = new cyWeb(_mysession);
            }
            else if (url.ToLower().Contains("/root/member/aeps.aspx"))
            {
                Application.Current.MainPage = new AEPSKYC(_mysession);
            }
        }

        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
        }


        /// <summary>
        /// Always returns true, so the platform never handles the back press itself: it first steps
        /// back through web view history and, once none is left, replaces the page with cyWeb.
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


                Application.Current.MainPage = new cyWeb(_mysession);
                return true;
            }
        }

        /// <summary>
        /// Steps one page back in the web view's history.
        /// </summary>
        private void OnBack(object sender, EventArgs args)
        {
            _webview.GoBack();
        }

        /// <summary>
        /// First OTP step. On success it stores the two returned ids in the hidden labels, swaps
        /// the send form for the verify form, and shows the resend button again after 30 seconds.
        /// </summary>
        private async void btnSendOTP_Clicked(object sender, EventArgs e)
        {
            if (await _lc.GetCurrentLocationAsync(_mysession))
            {
                try
                {
                    var longlat = _mysession.longlat.Split(',');
                    var jsondata = new Sendotpkyc(apiid, merchantkey, "SENDOTP", _mysession.memberid, longlat[1], longlat[0]);
                    string responsetext = await APIController.CallAPI_POSTMethod(_mysession.aepsurl, JsonConvert.SerializeObject(jsondata));
                    var jobb = JObject.Parse(responsetext);
                    if (jobb["statuscode"].ToString() == "TXN")
                    {
                        if (jobb["data"] != null)
                        {
                             // Convert.ToBoolean on a string accepts "true" or "false" in any
                             // letter case; any other text, such as "1", throws FormatException,
                             // which the catch shows as an alert.
                             var status = Convert.ToBoolean(jobb["data"]["status"].ToString());
                            if (status)
                            {
                                if(jobb["data"]["data"] != null)
                                {
                                    var primaryKeyId = jobb["data"]["data"]["primaryKeyId"].ToString();
                                    var encodeFPTxnId = jobb["data"]["data"]["encodeFPTxnId"].ToString();
                                    lblencodeFPTxnId.Text = encodeFPTxnId;
                                    lblprimaryKeyId.Text = primaryKeyId;
                                    frmKYCSENDOTP.IsVisible = btnSendOTP.IsVisible = btnReSendOTP.IsVisible = false;
                                    frmKYCVerifyOTP.IsVisible = true;
                                    await DisplayAlert("Alert","OTP Sent", "OK");
                                    // Waits 30 * 1000 ms = 30 s off the UI thread, then sets the
                                    // button back on the main thread, where control properties
                                    // must be changed. The task is discarded, so nothing waits for
                                    // it.
                                    _ = Task.Run(async () =>
                                    {
                                        await Task.Delay(30 * 1000);
                                        Device.BeginInvokeOnMainThread(() => btnReSendOTP.IsVisible = true);
                                    });
                                }
                            }
                            else
                            {
                                await DisplayAlert("Alert", jobb["data"]["message"].ToString(), "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Alert", "Something went wrong in Send otp", "OK");
                        }
                    }
                    // "TXN" and "ERR" are tested separately; any other status code shows nothing.
                    if (jobb["statuscode"].ToString() =="ERR")
                    {
                        if (jobb["data"] != null)
                        {
                            await DisplayAlert("Alert",jobb["data"]["message"].ToString(), "OK");
                        }
                    }
                }catch(Exception ex)
                {
                    await DisplayAlert("Alert",ex.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Alert","Location not enabled", "OK");
            }
        }
        /// <summary>
        /// Does not refresh the location, so it reuses whatever longlat was last stored. It sends
        /// the current ids from the labels and overwrites them with the new ones. The button is
        /// hidden again with no new timer, so it stays hidden afterwards.
        /// </summary>
        private async void btnReSendOTP_Clicked(object sender, EventArgs e)
        {
            try
            {
                var longlat = _mysession.longlat.Split(',');
                var jsondata = new Resendotpkyc(apiid, merchantkey, "RESENDOTP", _mysession.memberid, longlat[1], longlat[0],lblprimaryKeyId.Text,lblencodeFPTxnId.Text);
                string responsetext = await APIController.CallAPI_POSTMethod(_mysession.aepsurl, JsonConvert.SerializeObject(jsondata));
                var jobb = JObject.Parse(responsetext);
                if (jobb["statuscode"].ToString() == "TXN")
                {
                    if (jobb["data"] != null)
                    {
                        var status = Convert.ToBoolean(jobb["data"]["status"].ToString());
                        if (status)
                        {
                            if (jobb["data"]["data"] != null)
                            {
                                var primaryKeyId = jobb["data"]["data"]["primaryKeyId"].ToString();
                                var encodeFPTxnId = jobb["data"]["data"]["encodeFPTxnId"].ToString();
                                lblencodeFPTxnId.Text = encodeFPTxnId;
                                lblprimaryKeyId.Text = primaryKeyId;
                                btnReSendOTP.IsVisible = false;
                                await DisplayAlert("Alert", "OTP Sent", "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Alert", jobb["data"]["message"].ToString(), "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Something went wrong in Send otp", "OK");
                    }
                }
                if (jobb["statuscode"].ToString() == "ERR")
                {
                    if (jobb["data"] != null)
                    {
                        await DisplayAlert("Alert",jobb["data"]["message"].ToString(), "OK");
                    }
                }
            }catch(Exception ex)
            {
                await DisplayAlert("Alert",ex.Message, "OK");
            }
        }
        /// <summary>
        /// Needs a non-blank OTP but sends txtOTP.Text untrimmed. On success it only shows a
        /// message pointing to the web; the ids it reads from the response are not stored.
        /// </summary>
        private async void btnOTPVerify_Clicked(object sender, EventArgs e)
        {
            // Null text is turned into "" so it counts as blank.
            if((txtOTP.Text ?? "").Trim() != "")
            {
                
                try
                {
                    var longlat = _mysession.longlat.Split(',');
                    var jsondata = new Submitotpkyc(apiid, merchantkey, "SUBMITOTP", _mysession.memberid, longlat[1], longlat[0], lblprimaryKeyId.Text, lblencodeFPTxnId.Text,txtOTP.Text);
                    string responsetext = await APIController.CallAPI_POSTMethod(_mysession.aepsurl, JsonConvert.SerializeObject(jsondata));
                    var jobb = JObject.Parse(responsetext);
                    if (jobb["statuscode"].ToString() == "TXN")
                    {
                        if (jobb["data"] != null)
                        {
                            var status = Convert.ToBoolean(jobb["data"]["status"].ToString());
                            if (status)
                            {
                                if (jobb["data"]["data"] != null)
                                {
                                    var primaryKeyId = jobb["data"]["data"]["primaryKeyId"].ToString();
                                    var encodeFPTxnId = jobb["data"]["data"]["encodeFPTxnId"].ToString();
                                    await DisplayAlert("Alert","Kindly do kyc via web only ", "OK");
                                    
                                }
                            }
                            else
                            {
                                await DisplayAlert("Alert", jobb["data"]["message"].ToString(), "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Alert", "Something went wrong in Send otp", "OK");
                        }
                    }
                    if (jobb["statuscode"].ToString() == "ERR")
                    {
                        if (jobb["data"] != null)
                        {
                            await DisplayAlert("Alert",jobb["data"]["message"].ToString(), "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert",ex.Message, "OK");
                }
            }else
            {
                await DisplayAlert("Alert","Please Enter Valid","OK");
            }
        }
        private void btngotomainpage_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new cyWeb(_mysession);
        }
        /// <summary>
        /// Checks run in order: USB device, location, bank choice, then Aadhaar length. Only when
        /// all four pass does it build the payload. No request is posted from this handler.
        /// </summary>
        private async void btngotoKYC_Clicked(object sender, EventArgs e)
        {
            if (await CheckDevice())
            {
                if(await _lc.GetCurrentLocationAsync(_mysession))
                {
                    var longlat = _mysession.longlat.Split(',');
                    // Index 0 counts as no bank selected, just like -1.
                    if(cmbox.SelectedIndex > 0)
                    {
                        // Counts characters after trimming, not digits, so any 12-character entry
                        // passes.
                        if((txtAadharnumber.Text ?? "").Trim().Length == 12)
                        {
                            // banklist is the picker's ItemsSource, so the same index picks the
                            // matching bank entry.
                            var bankcode = banklist[cmbox.SelectedIndex].id;
                            var devicetype = cmboxdevices.SelectedItem?.ToString();
                            try
                            {
                                var jsondata = new BiometricAuthkyc(apiid, merchantkey, "BIOMATRICKYC", _mysession.memberid, longlat[1], longlat[0], lblprimaryKeyId.Text, lblencodeFPTxnId.Text,new credopayload(),new hardwaredata(txtAadharnumber.Text.Trim(),0,bankcode),"aadhar kyc");
                                // Publishes the serialized payload under the "allowFingerPrint"
                                // message with this page as sender; whatever subscribes to that
                                // message handles the fingerprint step.
                                MessagingCenter.Send(this, "allowFingerPrint", JsonConvert.SerializeObject(jsondata));
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("error", ex.Message, "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Alert", "Enter valid aadhar number", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Alert", "Select bank", "OK");
                    }
                    
                }else
                {
                    await DisplayAlert("Alert","Location not enabled", "OK");
                }
            }
            else
            {
                await DisplayAlert("Alert", "Device not connected", "OK");
            }
        }

        /// <summary>
        /// Returns true when Android's UsbManager lists at least one attached device. The alert
        /// isn't awaited, so the method returns without waiting for it to be dismissed. Nothing
        /// inside is awaited, so it runs synchronously and only wraps its result in a Task.
        /// </summary>
        private async Task<bool> CheckDevice()
        {
            bool isDeviceAvailable = false;
            var usbManager = (Android.Hardware.Usb.UsbManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.UsbService);
            var deviceList = usbManager.DeviceList;
            if (deviceList == null || deviceList.Count <= 0)
            {
                _=DisplayAlert("USB Devices", "No USB devices available.", "OK");
            }
            else
            {
                isDeviceAvailable = true;
            }
            return isDeviceAvailable;
        }
        /// <summary>
        /// Shows the chosen bank's name; -1 means the selection was cleared, so the label is left
        /// as it is.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = ((Picker)sender).SelectedIndex;
            if (selectedIndex != -1)
            {
                lblbanklist.Text = banklist[selectedIndex].bankName;
            }
        }

        /// <summary>
        /// Stays null until bind_banklist succeeds; its order matches the picker's items.
        /// </summary>
        public ObservableCollection<_bank_items> banklist { get; set; }

        /// <summary>
        /// Replaces banklist and the picker's items only on a "TXN" response whose data.status
        /// converts to true; otherwise both are left unchanged. Parsing or conversion errors
        /// propagate to the caller.
        /// </summary>
        public async Task bind_banklist()
        {
            var banklistaepskyc = new banklistaepskyc(apiid, merchantkey, "GETBANK");
            string responsetext = await APIController.CallAPI_POSTMethod(_mysession.aepsurl, JsonConvert.SerializeObject(banklistaepskyc));
            var jobb = JObject.Parse(responsetext);
            if (jobb["statuscode"].ToString() =="TXN")
            {
                if(jobb["data"] != null)
                {
                    if (Convert.ToBoolean(jobb["data"]["status"]))
                    {
                        var lstobj = jobb["data"]["data"].ToObject<List<_bank_items>>();
                        banklist = new ObservableCollection<_bank_items>(lstobj);
                        cmbox.ItemsSource = banklist;
                    }
                }
            }
        }

        
        public static string bankchooser = "";
        
        /// <summary>
        /// Opens the SDK download link on a background task that is discarded, so any failure to
        /// open it goes unobserved.
        /// </summary>
        private void btnsdkdownload_Clicked(object sender, EventArgs e)
        {
            var sdkurl = "https://payportal.example/aepsSDK/aeps_app.apk";
            _ = Task.Run(async () =>
            {
                await Launcher.OpenAsync(sdkurl);

            });
        }
        /// <summary>
        /// Serializes session fields, including userid twice and the password, then Base64-encodes
        /// the result and opens it as the v parameter of a custom-scheme URL. Every exception on
        /// this path is swallowed with no message.
        /// </summary>
        private void btngotoAEPS_Clicked(object sender, EventArgs e)
        {
            try
            {
                var jsondata = JsonConvert.SerializeObject(
                    new authaepskyc(
                     _mysession.userid,
                     _mysession.userid,
                     _mysession.password,
                     _mysession.email,
                     _mysession.memberid,
                     _mysession.name,
                     _mysession.baseurl,
                     _mysession.companyLogo
                    )
                );
                jsondata = Base64Encode(jsondata);
                // When the encoded text is longer than 69 characters, the literal "c7r4s" is
                // inserted after the first 69; e.g. 100 characters become 105. Text of 69
                // characters or fewer is sent unchanged.
                if (jsondata.Length > 69)
                {
                    var v1 = jsondata.Substring(0, 69);
                    var v2 = jsondata.Substring(69);
                    jsondata = v1 + "c7r4s" + v2;
                }
                try
                {
                    var url = "payportalaepssdk://payportal.example/aepssdk/authenticate.aspx?v=" + jsondata;
                    _ = Task.Run(async () =>
                    {
                        await Launcher.OpenAsync(url);

                    });
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
