/*
 * Exercises the login screen: input checks, password and one-time-code sign-in, a saved session
 * and the two side links, each ending on Login or the portal at its token page. Alerts are read
 * from what was printed. A failing server is reached by pointing PAYSITE_URL at an address where
 * the request fails, then the same step is retried against the real server.
 */
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xunit;

namespace App2.Tests
{
    public class SignInTests : AppTest
    {
        /// <summary>
        /// Returns the whole screen only if it is exactly the portal at applogin.aspx with a token
        /// of letters, digits, % and + ending in a URL-encoded "==", and an empty string otherwise.
        /// </summary>
        string PortalAtToken(string screen) =>
            Regex.Match(screen, "^== cyWeb\n_webview: " + Regex.Escape(Server + "/root/applogin.aspx?token=") + "[A-Za-z0-9%+]+%3d%3d\n$").Value;

        [Fact]
        public void PasswordLoginChecksThenOpensThePortal()
        {
            Start();
            Do("type txtmobileno 98765");
            Do("tap btnsbmt");
            Assert.Contains("! Unable to Login: Enter mobile no", Printed);
            // Checks run in order: a 5-digit number fails the mobile check, a 10-digit one with no
            // password fails the password check, and a wrong password stays on Login.
            Do("type txtmobileno 9876543210");
            Do("tap btnsbmt");
            Assert.Contains("! Unable to Login: Enter password", Printed);
            Do("type txtmobilepass wrong");
            Assert.Contains("btnsbmt: [Login]", Do("tap btnsbmt"));
            Assert.Contains("! Unable to Login: Invalid mobile number or password", Printed);

            Do("type txtmobilepass pa&ss#1");
            Assert.NotEmpty(PortalAtToken(Do("tap btnsbmt")));
            // The session is saved with the password as typed and the member id from the server.
            Assert.Contains("\"password\":\"pa&ss#1\",\"memberid\":\"PP1001\"", SecureStorage.GetAsync("oauth_Login").Result);
        }

        [Fact]
        public void ServerFailingOrLocationOffAtLogin()
        {
            Start();
            Do("type txtmobileno 9876543210");
            Do("type txtmobilepass pa&ss#1");
            Set("DEVICE_LOCATION", null);
            // With location off the tap stays on Login and shows no alert at all.
            Assert.StartsWith("== Login", Do("tap btnsbmt"));
            Assert.DoesNotContain("!", Printed);

            Set("DEVICE_LOCATION", "28.61,77.20");
            Set("PAYSITE_URL", "http://127.0.0.1:9");
            Do("tap btnsbmt");
            Assert.Contains("! Unable to Login: Something went wrong", Printed);
        }

        [Fact]
        public void OneTimeCodeLogin()
        {
            Start();
            Do("type txtmobileno 9123456780");
            Do("type txtmobilepass secret");
            // This number needs a one-time code: the screen swaps the login fields for the code
            // fields.
            var screen = Do("tap btnsbmt");
            Assert.Contains("userotp\n", screen);
            Assert.DoesNotContain("userlogin", screen);
            Do("type txtmobileotp 12345");
            Do("tap Button_Verifyotp");
            Assert.Contains("! Unable to Login: kindly enter valid otp", Printed);
            Do("type txtmobileotp 000000");
            Do("tap Button_Verifyotp");
            Assert.Contains("! Unable to Login: Invalid OTP", Printed);

            Do("type txtmobileotp 135790");
            Set("PAYSITE_URL", "http://127.0.0.1:9");
            Do("tap Button_Verifyotp");
            Assert.Contains("! Unable to Login: Something went wrong", Printed);
            Set("PAYSITE_URL", Server);
            Assert.NotEmpty(PortalAtToken(Do("tap Button_Verifyotp")));
        }

        [Fact]
        public void SavedSessionSignsInOrLeadsToLogin()
        {
            Assert.NotEmpty(PortalAtToken(SignedIn()));

            // A quote and a backslash in the password must survive the JSON session.
            Assert.NotEmpty(PortalAtToken(SignedIn("9000000001", "say \"welcome\\", "PP1003")));

            Assert.StartsWith("== Login", SignedIn(password: "changed"));
            SecureStorage.SetAsync("oauth_Login", "not a session");
            Assert.StartsWith("== Login", Start());
        }

        [Fact]
        public void ForgotPasswordAndBackToStartUp()
        {
            Start();
            Assert.Equal(Portal("/root/Member/ForgotPassword.aspx"), Do("tap btnforgotpassword"));
            Assert.StartsWith("== Login", Do("back"));
        }

        [Fact]
        public void NewRegistrationAndBackToStartUp()
        {
            Start();
            Assert.Equal(Portal("/registration.aspx"), Do("tap btnnewregistration"));
            Assert.StartsWith("== Login", Do("back"));
        }
    }
}
