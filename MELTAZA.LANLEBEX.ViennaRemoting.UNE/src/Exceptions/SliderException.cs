using System;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions
{
    /// <summary>
    /// Carries the device's slider error byte so callers can react to the specific rejection.
    /// </summary>
    public class SliderException : Exception
    {
        public SliderErrorCode SliderError;

        //Error Codes for Slider Exceptions
        //01h = “Slider Adjust not allowed by ruleset” 
        //02h = “Slider Modify not allowed by ruleset”
        //03h = “Slider change not multiple or out of bounds”
        //04h = “Storage area not available”
        //BBh = “Verification error” 
        //DEh = “Write error”
        public enum SliderErrorCode 
        {
            Unknown = 0,
            SliderAdjustNotAllowedByRuleset = 0x01,
            SliderModifyNotAllowedByRuleset = 0x02,
            SliderChangeNotMultipleOrOutOfBounds = 0x03,
            StorageAreaNotAvailable = 0x04,
            VerificationError = 0xBB,
            WriteError = 0xDE
        }

        /// <summary>
        /// Codes that are not listed in the enum map to Unknown, so SliderError always holds a
        /// named value.
        /// </summary>
        public SliderException(int code) : base("Slider Exception")
        {
            if (Enum.IsDefined(typeof(SliderErrorCode), code))
                SliderError = (SliderErrorCode)code;
            else
                SliderError = SliderErrorCode.Unknown;
        }
    }
}
