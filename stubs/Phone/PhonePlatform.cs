// Part of the phone stand-in: the Xamarin.Forms platform services a phone's head would give the app, for a
// headless phone. One UI thread runs a queue and a SynchronizationContext; timers keep their real intervals
// and a ticker drives animations to their end. Nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        public UiThread()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "ui" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public void Invoke(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception the app's code leaves unhandled crashes the app, as on a phone.
                    Console.Error.WriteLine("crash: " + ex);
                    Environment.Exit(1);
                }
            }
        }
    }

    class PhoneTicker : Ticker
    {
        readonly UiThread _ui;
        Timer _timer;

        public PhoneTicker(UiThread ui)
        {
            _ui = ui;
        }

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => _ui.Invoke(() => SendSignals(-1)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class PhoneResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Every call gives an empty dictionary here, unlike Xamarin.Forms on Android, whose
        /// provider fills in the Device.Styles entries.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The app's own storage (the image cache of UriImageSource), a folder in its data folder.
    class AppStore : IIsolatedStorageFile
    {
        readonly string _root;

        public AppStore(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    public class PhonePlatform : IPlatformServices
    {
        readonly UiThread _ui;
        readonly PhoneTicker _ticker;

        public PhonePlatform(UiThread ui)
        {
            _ui = ui;
            _ticker = new PhoneTicker(ui);
        }

        public static void Init(UiThread ui)
        {
            var platform = new PhonePlatform(ui);
            Device.PlatformServices = platform;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(platform._ticker);
            DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
        }

        public bool IsInvokeRequired => !_ui.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Unspecified here, whereas Xamarin.Forms on Android reports Light or Dark from the
        /// device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => _ui.Invoke(action);

        public Ticker CreateTicker() => _ticker;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var client = new HttpClient();
            // The cancellation token is not used, and a failing HTTP status throws
            // HttpRequestException here. Xamarin.Forms on Android passes the token on and gives
            // null for a failing status.
            return await client.GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new AppStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "store"));

        /// <summary>
        /// Only prints the URI, where Xamarin.Forms on Android starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures as 100 by 20 whatever the constraints, where Android measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.Invoke(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }
}
