/*
 * Holds the two-letter command strings the command classes send, plus the byte that closes a dump
 * configuration list. ConfirmXMLWriteDeviceCommand matches replies against the encoded bytes of
 * its code.
 */
namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants
{
    internal class CommandCodes
    {
        internal const string SET_ACTUAL_CODE = "sp";
        internal const string CONFIGURE_DUMP_BYTES_CODE = "di";
        internal const string READ_DUMP_SINGLE_CODE = "ds";
        internal const string WRITE_USER_INFO = "uv";
        internal const string WRITE_XML12 = "bw";
        internal const string CONFIRM_WXML_WRITE = "bx";
        internal const string INFO_INTERFACE = "ui";
        /// <summary>
        /// Appended by ConfigureDumpBytesDeviceCommand after the caller's bytes as a terminator.
        /// </summary>
        internal const byte DUMP_END_BYTE = 0xFF;
        internal const string PASSWORD = "be";
        /// <summary>
        /// Shared by the battery-percentage and charging commands, which differ only in their
        /// parameter byte.
        /// </summary>
        internal const string BATTERY = "bd";
        internal const string GET_SLEEPMODE_CODE = "bg";
        internal const string ACTIVATE_SLEEPMODE_CODE = "bh";
        internal const string READ_VERSION = "vv";
        internal const string DEACTIVATE_BLUETOOTH = "bo";
        internal const string READ_RULESETVERSION = "up";
        internal const string READ_NEXT_SERVICE_DATE = "ua";
        internal const string READ_XML12 = "ba";
        internal const string READ_XML3 = "sd";
        internal const string BEEP = "uq";
    }
}
