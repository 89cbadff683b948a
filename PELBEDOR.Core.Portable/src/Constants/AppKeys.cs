/*
 * Fixed app identification strings: an app code and a version tag.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    public static class AppKeys
    {
        public const string APP_CODE_KEY = "AOSA";
        public const string CURRENT_APP_VERSION = "cbracesetup_v1.2";
    }
}
