// The Android head's part, on the phone stand-in: set it up, create the app, run the main loop.
namespace App2.Droid
{
    public static class MainActivity
    {
        public static void Main() => Phone.Looper.Run(() => new App());
    }
}
