using MELTAZA.LANLEBEX.Core.Trace;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Usage metrics of the app; nothing is sent anywhere, events go to the trace.
    /// </summary>
    public static class UserMetrics
    {
        public static string Version { get; private set; }

        public static string BuildNumber { get; private set; }

        public static string BundleIdentifier { get; private set; }

        /// <summary>
        /// Called once when the app starts.
        /// </summary>
        public static void Init(string version, string buildNumber, string bundleIdentifier)
        {
            Version = version;
            BuildNumber = buildNumber;
            BundleIdentifier = bundleIdentifier;
            OBTrace.LogInfo($"App start {bundleIdentifier} {version} ({buildNumber})", nameof(UserMetrics));
        }
    }
}
