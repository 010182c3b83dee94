/*
 * A login page that checks a 10-character mobile number and a password, posts them with the
 * session's ip and longlat to the "login" API, and acts on the "status" field of the JSON reply.
 * Status "1" with data copies member details into the MySession passed to the constructor, saves
 * them as JSON under "oauth_Login" in SecureStorage, then calls Redirectmethod. Redirectmethod
 * posts to "encript", appends the URL-encoded result to starturl and replaces the main page with
 * cyWeb. Status "2" swaps the login panel for the OTP panel, whose verify button posts to
 * "login_via_otp" and handles the reply the same way.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using App2.Controller;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
namespace App2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public _location _lc = new _location();
        /// <summary>
        /// The constructor replaces this initial instance, so every later read and write goes to
        /// the caller's session object.
        /// </summary>
        private MySession _mysession = new MySession();
        public Login(MySession _my)
        {
            InitializeComponent();
            // Must run before LoadCompany, which reads companyLogo from this session.
            _mysession = _my;
            LoadCompany();
        }
        private void LoadCompany()
        {
            imglogo.Source = _mysession.companyLogo;
        }
        protected async void Button_Clicked(object sender, EventArgs e)
        {
            btnsbmt.Text = "Please wait...";
            // Nothing is posted unless GetCurrentLocationAsync returns true. callapi is not
            // awaited, so the button text returns to "Login" once callapi reaches its first await,
            // not when the reply arrives.
            if (await _lc.GetCurrentLocationAsync(_mysession))
            {
                callapi();
            }
            btnsbmt.Text = "Login";
        }
        private async void callapi()
        {
            try
            {
                //check empty
                txtmobileno.Text = txtmobileno.Text == null ? "" : txtmobileno.Text;
                // Both fields are set to empty when null, so the Trim calls below cannot throw on
                // a null Text.
                txtmobilepass.Text = txtmobilepass.Text == null ? "" : txtmobilepass.Text;

                // Only the trimmed length is checked, not the characters. For example, "987654321"
                // (9 characters) is rejected, while " 9876543210 " trims to 10 and passes, but the
                // untrimmed text is what gets posted.
                if (txtmobileno.Text.Trim() == "" || txtmobileno.Text.Trim().Length != 10)
                {
                    DisplayAlert("Unable to Login", "Enter mobile no", "OK");
                    return;
                }

                // Any non-blank password passes; like the number, it is sent untrimmed.
                if (txtmobilepass.Text.Trim() == "")
                {
                    DisplayAlert("Unable to Login", "Enter password", "OK");
                    return;
                }

             

                // The first step always sends an empty otp; the OTP step sends the code with the
                // same u and p.
                var postData = new { u = txtmobileno.Text, p = txtmobilepass.Text, ip = _mysession.ip, longlat = _mysession.longlat,otp="",login="APP" };
                string responsetext = await APIController.CallAPI_newAndroid(_mysession.baseurl, "login", JsonConvert.SerializeObject(postData));
                if (responsetext != "")
                {
                    JObject joresponse = JObject.Parse(responsetext);
                    // The status is compared as text, so a JSON 1 and a JSON "1" both match. If
                    // "status" is missing, the null index throws and the catch shows "Something
                    // went wrong".
                    if (joresponse["status"].ToString() == "1")
                    {
                        if (joresponse["data"] != null)
                        {
                            _mysession.userid = txtmobileno.Text;
                            _mysession.password = txtmobilepass.Text;
                            // Only the first element of "data" is read; an empty array throws here
                            // and ends in the catch.
                            _mysession.memberid = joresponse["data"][0]["memberid"].ToString();
                            _mysession.email = joresponse["data"][0]["email"].ToString();
                            _mysession.name = joresponse["data"][0]["firstname"].ToString() + " " + joresponse["data"][0]["lastname"].ToString();


                            var loginnew = new { userid = _mysession.userid, password = _mysession.password, memberid =_mysession.memberid, email =_mysession.email, name =_mysession.name };
                            await SecureStorage.SetAsync("oauth_Login", JsonConvert.SerializeObject(loginnew));
                            // Redirectmethod is async void and is not awaited, so a failure there
                            // cannot reach this catch. Its own catch shows the same message.
                            Redirectmethod();
                        }
                        else
                        {
                            DisplayAlert("Unable to Login", joresponse["message"].ToString(), "OK");
                        }
                    }
                    else if (joresponse["status"].ToString() == "2")
                    {
                        // The typed number and password stay in their fields, and
                        // Button_Verifyotp_Clicked reads them from there.
                        userotp.IsVisible = true;
                        userlogin.IsVisible = false;
                    }
                    else
                    {
                        DisplayAlert("Unable to Login", joresponse["message"].ToString(), "OK");
                    }
                }
                else
                {
                    DisplayAlert("Unable to Login", "Something went wrong", "OK");
                }
            }
            catch (Exception ex) 
            {
                DisplayAlert("Unable to Login", "Something went wrong", "OK");
            }
        }

        
        public async void Redirectmethod()
        {
            try
            {
                // Reads userid and password from the session, so it must run after a successful
                // login has filled them.
                var postData = new { u = _mysession.userid, p = _mysession.password, ip = _mysession.ip, longlat = _mysession.longlat, companyid=_mysession.companyid  };
                string responsetext = await APIController.CallAPI_newAndroid(_mysession.baseurl, "encript", JsonConvert.SerializeObject(postData));
                if (responsetext != "")
                {
                    JObject joresponse = JObject.Parse(responsetext);
                    // Status "1" with null data falls through silently, with no message and no
                    // page change.
                    if (joresponse["status"].ToString() == "1")
                    {
                        if (joresponse["data"] != null)
                        {
                            // HttpUtility.UrlEncode turns a space into "+" and "+" into "%2b", so
                            // data "a b+c" is appended as "a+b%2bc". starturl is overwritten with
                            // the result, so a second call would append to the already extended
                            // URL.
                            var curenturl = _mysession.starturl + HttpUtility.UrlEncode(joresponse["data"].ToString());
                            _mysession.starturl = curenturl;
                            _mysession.Curenturl = curenturl;
                            // The whole main page is replaced rather than pushed, so this Login
                            // page is no longer on screen.
                            Application.Current.MainPage = new cyWeb(_mysession);
                        }

                    }
                    else 
                    {
                        DisplayAlert("Unable to Login", "Something went wrong", "OK");
                    }
                }
                else
                {
                    DisplayAlert("Unable to Login", "Something went wrong", "OK");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Unable to Login", "Something went wrong", "OK");
            }


        }


        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed(); //call the event in base class too
        }

        private void btnforgotpassword_Clicked(object sender, EventArgs e)
        {
            // Only Curenturl changes; starturl keeps its value for any later redirect.
            _mysession.Curenturl = _mysession.baseurl + "/root/Member/ForgotPassword.aspx";
            Application.Current.MainPage = new cyWeb(_mysession);
        }

        private void btnnewregistration_Clicked(object sender, EventArgs e)
        {
            _mysession.Curenturl = _mysession.baseurl + "/registration.aspx";
            Application.Current.MainPage = new cyWeb(_mysession);
        }

        /// <summary>
        /// As in callapi, a bad response or a failed call ends in "Something went wrong".
        /// </summary>
        private async void Button_Verifyotp_Clicked(object sender, EventArgs e)
        {
            // The ?? covers a null Text. "12345" is rejected, while " 123456 " passes, but Text is
            // posted untrimmed.
            if ((txtmobileotp.Text ?? "").Trim().Length != 6)
            {
                DisplayAlert("Unable to Login", "kindly enter valid otp", "OK");
                return;
            }


            try
            {
                // UniqueId is always sent empty, and login is "APP" as in callapi.
                var postData = new { u = txtmobileno.Text, p = txtmobilepass.Text, ip = _mysession.ip, longlat = _mysession.longlat, otp = txtmobileotp.Text,UniqueId = "",login="APP" };
                string responsetext = await APIController.CallAPI_newAndroid(_mysession.baseurl, "login_via_otp", JsonConvert.SerializeObject(postData));
                if (responsetext != "")
                {
                    JObject joresponse = JObject.Parse(responsetext);
                    if (joresponse["status"].ToString() == "1")
                    {
                        if (joresponse["data"] != null)
                        {
                            _mysession.userid = txtmobileno.Text;
                            _mysession.password = txtmobilepass.Text;
                            _mysession.memberid = joresponse["data"][0]["memberid"].ToString();
                            _mysession.email = joresponse["data"][0]["email"].ToString();
                            _mysession.name = joresponse["data"][0]["firstname"].ToString() + " " + joresponse["data"][0]["lastname"].ToString();

                            var loginnew = new { userid = _mysession.userid, password = _mysession.password, memberid = _mysession.memberid, email = _mysession.email, name = _mysession.name };
                            await SecureStorage.SetAsync("oauth_Login", JsonConvert.SerializeObject(loginnew));
                            Redirectmethod();
                        }
                        else
                        {
                            DisplayAlert("Unable to Login", joresponse["message"].ToString(), "OK");
                        }
                    }
                    else if (joresponse["status"].ToString() == "2")
                    {
                        // A second status "2" keeps the OTP panel showing so another code can be
                        // entered.
                        userotp.IsVisible = true;
                        userlogin.IsVisible = false;
                    }
                    else
                    {
                        DisplayAlert("Unable to Login", joresponse["message"].ToString(), "OK");
                    }
                }
                else
                {
                    DisplayAlert("Unable to Login", "Something went wrong", "OK");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Unable to Login", "Something went wrong", "OK");
            }

        }
    }
}
