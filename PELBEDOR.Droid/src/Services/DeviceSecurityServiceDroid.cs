/*
 * Reports whether the Android device has a secure lock and reads the build number, version name
 * and package name from the app's own package info through the injected Context. Each package
 * property catches any failure, reports it to App Center analytics and crash tracking, and returns
 * a dash instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using PELBEDOR.Core.Portable.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Application = Xamarin.Forms.Application;

namespace PELBEDOR.Droid.Services
{
    public class DeviceSecurityServiceDroid : IDeviceSecurityService
    {
        #region ~ Constructor

        /// <summary>
        /// A null context makes IsDeviceSecure throw, while the properties catch the resulting
        /// error and return the dash.
        /// </summary>
        public DeviceSecurityServiceDroid(Context context)
        {
            this.context = context;
        }

        #endregion


        #region ~ Fields

        private readonly Context context;

        #endregion


        #region ~ Interface implementation

        public bool IsDeviceSecure()
        {
            //https://developer.android.com/reference/android/app/KeyguardManager.html
            KeyguardManager manager = (KeyguardManager)context.GetSystemService(Context.KeyguardService);
            // API 23 and up report any lock (PIN, pattern, password, or a locked SIM); API 16 to
            // 22 only know the keyguard state; anything older counts as unsecured.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                return manager.IsDeviceSecure;
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                return manager.IsKeyguardSecure;
            }

            return false;
        }

        /// <summary>
        /// The integer VersionCode is returned as text, so a version code of 42 becomes "42".
        /// </summary>
        public string BuildNumber
        {
            get
            {
                try
                {
                    // VersionCode is the integer build number from the package metadata.
                    int version = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.MetaData).VersionCode;

                    return version.ToString();
                }
                catch (Exception e)
                {
                    Analytics.TrackEvent($"BuildNumber {e.Message}");
                    // Both the event with the message text and the exception itself are sent, so
                    // the failure shows up in analytics and in crash reports.
                    Crashes.TrackError(e);
                }

                // Reached only when the lookup threw; the dash is the common placeholder all three
                // properties use for an unknown value.
                return "—";
            }
        }

        public string BuildVersion
        {
            get
            {
                try
                {
                    return context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.MetaData).VersionName;
                }
                catch (Exception e)
                {
                    Analytics.TrackEvent($"BuildVersion {e.Message}");
                    Crashes.TrackError(e);
                }

                return "—";
            }
        }

        public string BundleIdentifier
        {
            get
            {
                try
                {
                    // The package name is read back from the package info, so on success it equals
                    // the context's own package name.
                    return context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.MetaData).PackageName;
                }
                catch (Exception e)
                {
                    Analytics.TrackEvent($"BundleIdentifier {e.Message}");
                    Crashes.TrackError(e);
                }

                return "—";
            }
        }

        #endregion
    }
}
