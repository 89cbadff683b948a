// Stand-in for Xamarin.Essentials' Platform on Android: keeps the current activity that Init hands in.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Essentials' link to the Android activity.
    /// </summary>
    public static class Platform
    {
        /// <summary>The activity given to <see cref="Init(Activity, Bundle)"/>.</summary>
        public static Activity CurrentActivity { get; private set; }

        public static Android.Content.Context AppContext => Application.Context;

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>Essentials' own permission requests; the stand-in makes none, so there is nothing to complete.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}
