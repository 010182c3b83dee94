/*
 * Builds the app object: the constructor loads its XAML resources, then makes a new MainPage the
 * root page; start, sleep and resume hooks do nothing. _bank_items pairs an id with a bank name.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2
{ 
    public class _bank_items
    {
        public string id { get; set; }
        public string bankName { get; set; }
    }
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
