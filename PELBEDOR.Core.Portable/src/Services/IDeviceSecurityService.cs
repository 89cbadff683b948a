/*
 * Reports whether the device is secure, plus the app's build number, version and bundle
 * identifier.
 */
namespace PELBEDOR.Core.Portable.Services
{
    public interface IDeviceSecurityService
    {
        bool IsDeviceSecure();

        string BuildNumber { get; }

        string BuildVersion { get; }

        string BundleIdentifier { get; }
    }
}
