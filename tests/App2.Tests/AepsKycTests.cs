using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace App2.Tests
{
    public class AepsKycTests : AppTest
    {
        /// <summary>Signed in, from the services page of the portal, a link to the AEPS page.</summary>
        string Aeps(string mobile = "9876543210", string password = "pa&ss#1", string memberid = "PP1001")
        {
            SignedIn(mobile, password, memberid);
            Do("go " + Server + "/root/member/services.aspx");
            return Do("go " + Server + "/root/member/aeps.aspx");
        }

        [Fact]
        public void PendingKycShowsTheMemberFormAndLoadsTheBanks()
        {
            Assert.Equal("== AEPSKYC\nfrmKYCSENDOTP\ntxtmemberid: PP1001\nbtnSendOTP: [Submit]\n", Aeps());
            Assert.Contains("! Alert: KYC pending", Printed);
            Assert.Equal(new[] { "Select bank", "State Bank of India", "ICICI Bank", "HDFC Bank" },
                Application.Current.MainPage.FindByName<Picker>("cmbox").Items);
        }

        [Fact]
        public void PendingKycOneTimeCode()
        {
            Aeps();
            var screen = Do("tap btnSendOTP");
            Assert.Equal("== AEPSKYC\nfrmKYCVerifyOTP\ntxtOTP: \nbtnOTPVerify: [Verify]\n", screen);
            Assert.Contains("! Alert: OTP Sent", Printed);
            Do("tap btnOTPVerify");
            Assert.Contains("! Alert: Please Enter Valid", Printed);
            Do("type txtOTP 111111");
            Do("tap btnOTPVerify");
            Assert.Contains("! Alert: Invalid OTP", Printed);

            Assert.True(SpinWait.SpinUntil(() => Do("").Contains("btnReSendOTP: [RESENDOTP]"), 35000));
            Assert.DoesNotContain("btnReSendOTP", Do("tap btnReSendOTP"));
            Assert.Equal(2, Printed.Split("! Alert: OTP Sent").Length - 1);
            Do("type txtOTP 482913");
            Do("tap btnOTPVerify");
            Assert.Contains("! Alert: Kindly do kyc via web only", Printed);
        }

        [Fact]
        public void ReadyPanelOpensTheAepsAppTheDownloadAndTheMainPage()
        {
            var screen = Aeps("9123456780", "secret", "PP1002");
            Assert.Contains("frmredyforAEPS\n", screen);
            Assert.Contains("lblMemberid2: MemberId: PP1002\nlblKYCStatus2: KYC Status: KYC completed\n", screen);
            Do("tap btngotoAEPS");
            AssertPrinted("open: payportalaepssdk://payportal.example/aepssdk/authenticate.aspx?v=");
            Do("tap btnsdkdownload");
            AssertPrinted("open: https://payportal.example/aepsSDK/aeps_app.apk");
            Assert.Equal(Portal("/root/member/services.aspx"), Do("tap btngotomainpage1"));
        }

        [Fact]
        public void NotOnBoardOpensOnBoardingAndLeadsBackToThePortal()
        {
            Assert.Equal("== AEPSKYC\n_webview: " + Server + "/AEPS/Onboarding.aspx?memberid=PP1003\n", Aeps("9000000001", "say \"welcome\\", "PP1003"));
            Assert.Contains("! Alert: AEPS onboarding not done", Printed);
            Assert.Equal(Portal("/root/member/services.aspx"), Do("go " + Server + "/root/member/aeps.aspx?isapp=true"));
            Do("go " + Server + "/root/member/aeps.aspx");
            Assert.Equal(Portal("/root/member/services.aspx"), Do("back"));
        }

        [Fact]
        public void UnknownMemberOrLocationOffIsTold()
        {
            Assert.Equal("== AEPSKYC\n", Aeps(memberid: "PP9999"));
            Assert.Contains("! Alert: Member not found", Printed);
            Assert.Equal(Portal("/root/member/services.aspx"), Do("back"));
            Set("DEVICE_LOCATION", null);
            Do("go " + Server + "/root/member/aeps.aspx");
            Assert.Contains("! Alert: Location not enabled", Printed);
        }
    }
}
