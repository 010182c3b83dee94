/*
 * Startup page that records the host's IPv4 address, loads company details from the API, then
 * picks the next page. Once the company data is in the session, a saved login from secure storage
 * is sent to the API together with the location and IP. A reply with status "1" and data opens
 * cyWeb at the start URL plus that data. A missing, incomplete, rejected or failing login opens
 * Login instead.
 */
using System;
using System.Net.Http;
using System.Net;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using System.Web;
using App2.Controller;
using System.Net.Sockets;
using System.Linq;
using Newtonsoft.Json;

namespace App2
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// One session object is filled by the constructor, Loadcompanyinfo and loadsession, then
        /// passed to whichever page replaces this one.
        /// </summary>
        private MySession _mysession = new MySession();
        public _location _lc = new _location();
        public MainPage()
        {
            InitializeComponent();

            // Takes the first IPv4 address of this host's name entry; if there is none,
            // FirstOrDefault gives null and ?. leaves ip null.
            string ip = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList
              .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString();
            _mysession.ip = ip;

            // Not awaited, so the constructor returns before the company request finishes;
            // navigation happens later, inside loadsession.
            Loadcompanyinfo();
        }

        private async void Loadcompanyinfo()
        {
            try
            {
                string sresult = await APIController.LoadCompany();
                JObject joresponse = JObject.Parse(sresult);
                // Only status "1" with a data array goes on, and element 0 supplies the logo,
                // company id and redirect URL. Any other reply, or an exception, leaves this page
                // showing with no navigation.
                if (joresponse["status"].ToString() == "1" && joresponse["data"] != null)
                {
                    _mysession.companyLogo = joresponse["data"][0]["CompanyLogo"].ToString();
                    _mysession.companyid = joresponse["data"][0]["cid"].ToString();
                    _mysession.starturl = joresponse["data"][0]["redirecturl"].ToString();
                    loadsession();
                }
            }
            catch (System.Exception e)
            {
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        public async void loadsession()
        {
            string savedsession = await SecureStorage.GetAsync("oauth_Login");
            // Location is fetched first so that longlat is set, or left as before, when the login
            // payload is built.
            await _lc.GetCurrentLocationAsync(_mysession);

            if (savedsession != null && savedsession != "")
            {
                try
                {
                    JObject sessiondata_json = JObject.Parse(savedsession);

                    // Only userid and password are checked. If memberid, name or email is missing,
                    // ToString throws and the catch below opens Login.
                    if (sessiondata_json["userid"] != null &&
                        sessiondata_json["password"] != null &&
                        sessiondata_json["userid"].ToString() != "" &&
                        sessiondata_json["password"].ToString() != "")
                    {
                        _mysession.userid = sessiondata_json["userid"].ToString();
                        _mysession.password = sessiondata_json["password"].ToString();
                        _mysession.memberid = sessiondata_json["memberid"].ToString();
                        _mysession.name = sessiondata_json["name"].ToString();
                        _mysession.email = sessiondata_json["email"].ToString();

                        string myloginstr = JsonConvert.SerializeObject(new { u = _mysession.userid, p = _mysession.password, ip = _mysession.ip, longlat = _mysession.longlat, companyid = _mysession.companyid });
                        
                        string result = await APIController.CallAPI_newAndroid(_mysession.baseurl,"encript", myloginstr);
                        if (result != "")
                        {
                            JObject joresponse = JObject.Parse(result);
                            if (joresponse["status"].ToString() == "1")
                            {
                                // When status is "1" but data is null, no page change happens at
                                // all.
                                if (joresponse["data"] != null)
                                {
                                    var auth_savedsession = new { userid = _mysession.userid, password = _mysession.password, memberid = _mysession.memberid, name = _mysession.name, email = _mysession.email };
                                    await SecureStorage.SetAsync("oauth_Login", JsonConvert.SerializeObject(auth_savedsession));
                                    // The returned data is URL-encoded and appended directly to
                                    // the redirect URL, so data "a b" is added as "a+b".
                                    string lstrurl = _mysession.starturl + HttpUtility.UrlEncode(joresponse["data"].ToString());

                                    _mysession.starturl = lstrurl;
                                    _mysession.Curenturl = lstrurl;
                                    Application.Current.MainPage = new cyWeb(_mysession);
                                }
                            }
                            else
                            {
                                Application.Current.MainPage = new Login(_mysession);
                            }
                        }
                        else
                        {
                            Application.Current.MainPage = new Login(_mysession);
                        }
                        
                    }
                     else
                    {
                        Application.Current.MainPage = new Login(_mysession);
                    }
                }
                catch (System.Exception ex)
                {
                    Application.Current.MainPage = new Login(_mysession);
                }
            }
            else
            {
                Application.Current.MainPage = new Login(_mysession);
            }

         }

        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;
        }
        /// <summary>
        /// Always reports the back press as handled, even when there is no Shell to pop, so the
        /// system never closes this page on back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Shell.Current?.Navigation.PopAsync();
            return true;
        }

    }
}
