/*
 * Setting names for the EULA acceptance flag and the stored app version.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    public class SettingKeys
    {
        public const string EULA_ACCEPTED_KEY = "eula_accepted";
        public const string APP_VERSION = "app_version";
    }
}
