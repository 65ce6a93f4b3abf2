// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init and the platform services it
// gives Xamarin.Forms (main-thread dispatch through the main looper, timers, an animation ticker,
// named sizes, a system resources provider, the device's screen). There is no screen: the
// ticker reports SystemEnabled false (animations off in the system settings), so Forms ends
// every animation at once, and native sizes measure zero.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        internal static global::Android.App.Activity Activity { get; private set; }

        /// <summary>Call on the main thread, in the activity's OnCreate, before the Application is made.</summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            Activity = activity;
            if (Looper.MainLooper == null)
                Looper.PrepareMainLooper();
            Xamarin.Essentials.MainThread.SetMainThread();

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            if (!IsInitialized)
            {
                DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            }
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class AndroidPlatformServices : IPlatformServices
    {
        static Handler Main => new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This is always Light in this stub, whereas Forms on Android follows the system's
        /// night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Main.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Editor).IsAssignableFrom(targetElementType) || typeof(Entry).IsAssignableFrom(targetElementType) ? 18 : 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, whereas Forms on Android first looks the name up
        /// among the platform's color resources.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new IsolatedStorage(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, ".isolated-storage"));

        // No browser is installed on this phone: the request goes to the log.
        public void OpenUriAction(Uri uri) => global::Android.Util.Log.Info("OpenUri", uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = Main;
            void Tick() { if (callback()) handler.PostDelayed(Tick, (long)interval.TotalMilliseconds); }
            handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => Forms.Activity?.Finish();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    class AndroidTicker : Ticker
    {
        Timer timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer() =>
            timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals(-1)), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The phone's screen, as Xamarin.Essentials reports it.</summary>
    class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width, Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height);
        public override double ScalingFactor => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
    }

    /// <summary>The Device.Styles that Android's text appearances give.</summary>
    class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The font sizes are fixed numbers here, whereas Forms on Android reads them from the text
        /// appearances of the activity's current theme.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(22),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(17),
                [Device.Styles.BodyStyleKey] = LabelStyle(14),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(17),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }
    }

    /// <summary>Forms' file cache in a folder of the app's data.</summary>
    class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string root;

        public IsolatedStorage(string root) { this.root = root; Directory.CreateDirectory(root); }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
