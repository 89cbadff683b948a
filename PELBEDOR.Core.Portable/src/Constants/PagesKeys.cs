/*
 * Page keys for the navigation stack. The values are title-style texts with spaces and mixed case,
 * so any change to a constant needs the same change to the matching definition in AppShell.xaml,
 * or the pages no longer line up.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    /// <summary>
    /// Defines all the "clickable" pages in a navigation page stack. Must match with the pages definitions in the AppShell.xaml.
    /// </summary>
    public static class PagesKeys
    {
        public const string MANAGE_DEVICES_PAGE_KEY = "Manage Devices";
        public const string BLUETOOTH_PIN_INPUT_PAGE_KEY = "Bluetooth Pin Input";
        public const string CALIBRATION_PAGE_KEY = "Calibration";
        public const string STANCE_PHASE_PAGE_KEY = "Stance Phase";
        public const string USER_INFO_PAGE_KEY = "User Information";
        public const string USER_LOGIN_PAGE_KEY = "User Login";
        public const string GENERAL_SETTINGS_PAGE_KEY = "General Settings";
        public const string OPTIMIZATION_OF_LEVEL_WALKING_PAGE_KEY = "Optimization of Level Walking";
        /// <summary>
        /// Unlike the other multi-word values, this one has no space between its words.
        /// </summary>
        public const string MY_MODES_PAGE_KEY = "MyModes";
        public const string COCKPIT_APP_CONFIGURATION_PAGE_KEY = "Cockpit App Configuration";
        public const string DATA_OVERVIEW_PAGE_KEY = "Data Overview";
        /// <summary>
        /// The constant is named for an imprint page, but its value is "About".
        /// </summary>
        public const string IMPRINT_PAGE_KEY = "About";
        public const string APP_SETTINGS_PAGE_KEY = "App Settings";
    }
}
