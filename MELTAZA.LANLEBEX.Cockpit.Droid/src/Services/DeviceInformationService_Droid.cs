/*
 * Reports the app's version name, version code and package name through Android's PackageManager,
 * using the Context given at construction.
 */
using Android.Content;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Droid.Services
{
    /// <summary>
    /// Version data of the installed package.
    /// </summary>
    public class DeviceInformationService_Droid : IDeviceInformationService
    {
        private readonly Context context;

        public DeviceInformationService_Droid(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each read queries the package info again; flags 0 asks for no extra data.
        /// </summary>
        public string Version => context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;

        public string BuildNumber => context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString();

        public string BundleIdentifier => context.PackageName;
    }
}
