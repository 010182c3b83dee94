/*
 * Drives a signed-in app through its web portal with typed commands and checks where each move
 * lands. A "go" with a URL shows which pages stay in the web view, which leave the start screen
 * showing and only print an "open:" line, and which bring up the QR scanner. Scanner() signs in
 * and opens that scanner, and the scan, photo and back tests start from it and compare later
 * screens with its own. The permission test calls the camera helper directly and reads its prompt
 * from what was printed.
 */
using System;
using System.IO;
using App2.Controller;
using Xamarin.Essentials;
using Xunit;

namespace App2.Tests
{
    public class PortalTests : AppTest
    {
        const string Payment = "/root/member/scan_qr_pay.aspx?app=close&uid=shop%40bank";

        string Scanner()
        {
            SignedIn();
            return Do("go " + Server + "/root/member/scan_qr_pay.aspx?app=open");
        }

        [Fact]
        public void LinksAreRouted()
        {
            var start = SignedIn();
            Assert.Equal(Portal("/root/member/services.aspx"), Do("go " + Server + "/root/member/services.aspx"));
            // The login and receipt pages keep the signed-in start screen; the receipt page, like
            // the upi and tel links, is only printed as opened.
            Assert.Equal(start, Do("go " + Server + "/root/memberlogin.aspx"));
            Assert.Equal(start, Do("go " + Server + "/root/receiptprint.aspx?e=42"));
            AssertPrinted("open: " + Server + "/root/receiptprint.aspx?e=42");
            Assert.Equal(start, Do("go upi://pay?pa=shop@bank"));
            AssertPrinted("open: upi://pay?pa=shop@bank");
            Assert.Equal(start, Do("go tel:+911234567890"));
            AssertPrinted("open: tel:+911234567890");
            Assert.StartsWith("== QRScanner", Do("go " + Server + "/root/member/scan_qr_pay.aspx?app=open"));
        }

        [Fact]
        public void LogoutClearsTheSessionAndStartsAgain()
        {
            SignedIn();
            Assert.StartsWith("== Login", Do("go " + Server + "/root/logout.aspx"));
            // Logout stores an empty string for the session instead of keeping the old one.
            Assert.Equal("", SecureStorage.GetAsync("oauth_Login").Result);
        }

        [Fact]
        public void BackGoesThroughHistoryThenByTheRecordedUrl()
        {
            var start = SignedIn();
            Do("go " + Server + "/root/member/services.aspx");
            Assert.Equal(start, Do("back"));

            Do("go " + Server + "/root/member/scan_qr_pay.aspx?app=open");
            Do("scan upi://pay?pa=shop@bank&pn=Shop");
            // After a scan, back shows the pay page with app=apppage rather than the payment page,
            // then services, and at that oldest page back stays put.
            Assert.Equal(Portal("/root/member/scan_qr_pay.aspx?app=apppage"), Do("back"));
            Assert.Equal(Portal("/root/member/services.aspx"), Do("back"));
            Assert.Equal(Portal("/root/member/services.aspx"), Do("back"));
        }

        [Fact]
        public void ScannedCodeOpensThePayment()
        {
            var scanner = Scanner();
            Assert.Equal("== QRScanner\nzxing: scanning\nbtnimageupload: [Upload Image]\n", scanner);
            Assert.Equal(scanner, Do("scan shop@bank"));
            Assert.Equal(Portal(Payment), Do("scan upi://pay?pa=shop@bank&pn=Shop"));
        }

        [Fact]
        public void BackFromTheScannerOpensThePayPage()
        {
            Scanner();
            Assert.Equal(Portal("/root/member/scan_qr_pay.aspx"), Do("back"));
        }

        [Fact]
        public void PhotoOfACodeOpensThePayment()
        {
            Scanner();
            Set("DEVICE_PHOTO", Path.Combine(AppContext.BaseDirectory, "qr.png"));
            Assert.Equal(Portal(Payment), Do("tap btnimageupload"));
        }

        [Fact]
        public void NoPhotoOrNoCodeInItDoesNothing()
        {
            var scanner = Scanner();
            // DEVICE_PHOTO is still null from the constructor here, so the tap picks no photo.
            Assert.Equal(scanner, Do("tap btnimageupload"));
            Set("DEVICE_PHOTO", Path.Combine(AppContext.BaseDirectory, "nocode.jpg"));
            Assert.Equal(scanner, Do("tap btnimageupload"));
        }

        [Fact]
        public void CameraPermissionIsAskedOnlyWhenNotGranted()
        {
            Assert.Equal(PermissionStatus.Granted, new _CameraPermission().CheckAndRequestCameraPermission().Result);
            Assert.DoesNotContain("? Allow", Printed);
            Set("DEVICE_CAMERA", "Denied");
            Assert.Equal(PermissionStatus.Denied, new _CameraPermission().CheckAndRequestCameraPermission().Result);
            Assert.Contains("? Allow Camera", Printed);
        }
    }
}
