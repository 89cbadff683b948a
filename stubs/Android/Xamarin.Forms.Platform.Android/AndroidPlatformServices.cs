// Stand-in for Xamarin.Forms' Android platform services (Xamarin.Forms.Platform.Android): main thread, timers, sizes, hashes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The platform services Forms calls through <see cref="Device.PlatformServices"/>. Main-thread work is
    /// posted to the main thread's synchronization context, or runs inline when there is none.
    /// </summary>
    internal class AndroidPlatformServices : IPlatformServices
    {
        private readonly SynchronizationContext mainThread;

        public AndroidPlatformServices(SynchronizationContext mainThread)
        {
            this.mainThread = mainThread;
        }

        public bool IsInvokeRequired => mainThread != null && SynchronizationContext.Current != mainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (mainThread == null) action();
            else mainThread.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new AndroidTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 20;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The Android stand-in keeps no isolated storage.");

        public void OpenUriAction(Uri uri) => System.Diagnostics.Debug.WriteLine("open uri: " + uri);

        public void QuitApplication() { }

        /// <summary>
        /// Calls <paramref name="callback"/> on the main thread every <paramref name="interval"/> while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// The animation clock: signals about 60 times a second on the main thread while enabled.
    /// </summary>
    internal class AndroidTicker : Ticker
    {
        private readonly AndroidPlatformServices services;
        private Timer timer;

        public AndroidTicker(AndroidPlatformServices services)
        {
            this.services = services;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// A phone screen of 360 x 640 dp at scale 1.
    /// </summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(360, 640);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 1;
    }

    /// <summary>
    /// The system resources of <see cref="Application"/>: the stand-in has no platform styles.
    /// </summary>
    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
