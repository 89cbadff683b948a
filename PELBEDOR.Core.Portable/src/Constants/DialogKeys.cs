/*
 * Identifier strings for the app's dialogs, one constant per dialog, all values distinct.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    public class DialogKeys
    {
        public const string EULA_DIALOG = "eulaDialog";
        public const string OSL_DIALOG = "oslDialog";
        public const string LOGIN_DIALOG = "loginDialog";
        public const string CALIBRATION_SUCCEEDED_DIALOG = "calibrationSucceededDialog";
        public const string COCKPIT_APP_CONFIG_TRANSFER_DIALOG = "cockpitAppConfigTransferDialog";
        public const string CONNECT_TO_DEVICE_DIALOG = "connectToDeviceDialog";
        /// <summary>
        /// Names a progress bar the user cannot cancel, not a content dialog like the other keys.
        /// </summary>
        public const string PROGRESSBAR_NOT_CANCELABLE = "progressNotCancelable";
    }
}
