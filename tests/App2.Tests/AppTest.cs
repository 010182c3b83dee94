using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Phone;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App2.Tests
{
    /// <summary>
    /// Runs the app on the phone stand-in against the stand-in server, as a member runs it from the
    /// start command: each step is a command typed on the text screen.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly StringWriter printed = new StringWriter();
        static readonly TextWriter console = TextWriter.Synchronized(printed);
        protected static readonly string Server =
            PayServer.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data.json")).Urls.First();
        Looper phone;

        static AppTest() => Console.SetOut(console);

        protected AppTest()
        {
            Set("PAYSITE_URL", Server);
            Set("AEPS_URL", Server + "/api/Aeps_V3.aspx");
            Set("DEVICE_STORAGE", Directory.CreateTempSubdirectory().FullName);
            Set("DEVICE_LOCATION", "28.61,77.20");
            Set("DEVICE_PHOTO", null);
            Set("DEVICE_CAMERA", null);
            lock (console)
                printed.GetStringBuilder().Clear();
        }

        protected static void Set(string name, string value) => Environment.SetEnvironmentVariable(name, value);

        /// <summary>The start command: a new phone, the app on it; returns the first screen.</summary>
        protected string Start()
        {
            phone?.Do("quit");
            phone = Looper.Start(() => new App());
            return phone.Do("");
        }

        /// <summary>Starts with a saved session, as after an earlier sign-in.</summary>
        protected string SignedIn(string mobile = "9876543210", string password = "pa&ss#1", string memberid = "PP1001")
        {
            SecureStorage.SetAsync("oauth_Login", JsonConvert.SerializeObject(new { userid = mobile, password, memberid, email = "", name = "" }));
            return Start();
        }

        protected string Do(string command) => phone.Do(command);

        /// <summary>The screen of the portal at a page of the server.</summary>
        protected static string Portal(string path) => "== cyWeb\n_webview: " + Server + path + "\n";

        /// <summary>What the phone printed in this test: alerts, opened links.</summary>
        protected string Printed
        {
            get
            {
                lock (console)
                    return printed.ToString();
            }
        }

        /// <summary>Waits for a line that another thread prints, as the launcher does.</summary>
        protected void AssertPrinted(string text) =>
            Assert.True(SpinWait.SpinUntil(() => Printed.Contains(text), 5000), "not printed: " + text + "\n" + Printed);

        public void Dispose() => phone?.Do("quit");
    }
}
