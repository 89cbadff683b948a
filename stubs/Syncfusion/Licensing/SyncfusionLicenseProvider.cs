// Stand-in for the Syncfusion.Licensing package (not served here): RegisterLicense takes the key and checks nothing.
namespace Syncfusion.Licensing
{
    /// <summary>
    /// Holds the licence key the app registers at start.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        internal static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
