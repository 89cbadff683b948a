// Stand-in for Xamarin.Forms' Android platform entry (Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android).
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Whether the activity shows Android's title bar.
    /// </summary>
    public enum AndroidTitleBarVisibility
    {
        Default,
        Never
    }

    /// <summary>
    /// Starts Forms on the Android stand-in: the platform services, the device info and the system resources.
    /// </summary>
    public static class Forms
    {
        /// <summary>
        /// The activity handed to <see cref="Init"/>.
        /// </summary>
        public static Context Context { get; private set; }

        /// <summary>
        /// The title bar visibility last set; the stand-in draws no title bar.
        /// </summary>
        public static AndroidTitleBarVisibility TitleBarVisibility { get; private set; }

        /// <summary>
        /// Sets <see cref="Device.PlatformServices"/> (main-thread calls go to the synchronization context
        /// current at this call, if any), the device info and idiom, and registers the system resources.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(System.Threading.SynchronizationContext.Current);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        public static void SetTitleBarVisibility(Context activity, AndroidTitleBarVisibility visibility)
        {
            TitleBarVisibility = visibility;
        }
    }
}
