// Stand-in for the phone's main looper and for what Forms.Init sets up on a phone: one thread runs
// posted work in order under its own SynchronizationContext, and Device.PlatformServices and the
// system resources are in place. When the loop is idle (nothing posted, no async void handler of the
// app pending) the screen is read off, and the next command runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Looper : SynchronizationContext, IPlatformServices, ISystemResourcesProvider, IIsolatedStorageFile
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly ManualResetEventSlim idle = new ManualResetEventSlim();
        Thread thread;
        int operations;
        bool running = true;
        ExceptionDispatchInfo crash;
        string screen;
        Action<string> onIdle;

        /// <summary>The start: the app on this thread, the text screen on standard input and output.</summary>
        public static void Run(Func<Application> createApp)
        {
            var looper = new Looper();
            var wanted = new SemaphoreSlim(0);
            var waiting = false;
            string printed = null;
            looper.onIdle = screen =>
            {
                if (screen != printed || !waiting)
                    Console.Write((printed = screen) + "> ");
                if (!waiting)
                {
                    waiting = true;
                    wanted.Release();
                }
            };
            new Thread(() =>
            {
                while (true)
                {
                    wanted.Wait();
                    var line = Console.ReadLine() ?? "quit";
                    looper.queue.Add(() =>
                    {
                        waiting = false;
                        looper.running = Screen.Command(line);
                    });
                }
            }) { IsBackground = true }.Start();
            looper.Loop(createApp);
            looper.crash?.Throw();
        }

        /// <summary>For tests: the app on a thread of its own; returns once it is idle.</summary>
        public static Looper Start(Func<Application> createApp)
        {
            var looper = new Looper();
            new Thread(() => looper.Loop(createApp)) { IsBackground = true }.Start();
            looper.idle.Wait();
            looper.crash?.Throw();
            return looper;
        }

        /// <summary>For tests: runs one command as typed on the text screen, waits until idle, returns the screen.</summary>
        public string Do(string command)
        {
            crash?.Throw(); // a crashed app runs no more commands
            lock (queue)
            {
                idle.Reset();
                queue.Add(() => running = Screen.Command(command));
            }
            idle.Wait();
            crash?.Throw();
            return screen;
        }

        void Loop(Func<Application> createApp)
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            queue.Add(() => Screen.Show(createApp()));
            try
            {
                while (running)
                {
                    lock (queue)
                        if (queue.Count == 0 && operations == 0)
                        {
                            screen = Screen.Text();
                            onIdle?.Invoke(screen);
                            idle.Set();
                        }
                    queue.Take()();
                }
            }
            catch (Exception e)
            {
                crash = ExceptionDispatchInfo.Capture(e);
            }
            idle.Set();
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            queue.Add(() => { });
        }

        public override SynchronizationContext CreateCopy() => this;

        public bool IsInvokeRequired => Thread.CurrentThread != thread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => this;

        // The image cache's folder: there, and never written, as no image is drawn.
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);

        public Task CreateDirectoryAsync(string path) => throw new NotSupportedException();

        public Task<bool> GetFileExistsAsync(string path) => throw new NotSupportedException();

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => throw new NotSupportedException();

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => throw new NotSupportedException();

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
