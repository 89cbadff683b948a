namespace PELBEDOR.Core.Portable.Constants
{
    /// <summary>
    /// Lists all relevant IDs for orthosis (PELBEDOR) variants. Is independent of the PELBEDOR-type used (knee or ankle etc.)
    /// </summary>
    public class PelbedorDeviceDriverConstants
    {
        /// <summary>
        /// Slider identifiers sent to the device. They must match the IDs in the device ruleset
        /// exactly.
        /// </summary>
        public const string BODY_HEIGHT_SLIDER = "SL_BDYHGHT";
        public const string BODY_WEIGHT_SLIDER = "SL_BDYWGHT";
        public const string KNEE_EXT_ANG_SLIDER = "SL_KNEXTANG";
        public const string FRONT_ANG_SLIDER = "SL_FRONTANG";
        public const string FRONT_KNEE_GROUND_SLIDER = "SL_KNGND";
        public const string BILATERAL_SLIDER = "SL_BILATERAL";
        public const string STANCE_FLEX_RES_SLIDER = "SL_STF";
        public const string SITTING_FUNCTION = "SL_SITFUN";
        public const string STANDING_FUNCTION = "SL_STNCFUN";
        public const string STANDING_FUNCTION_TYPE = "SL_STNCFUNTYPE";
        public const string YIELDING_FLEXION_RESISTANCE = "SL_STFPLUS";
        public const string EXTENSION_RESISTANCE = "SL_STE";
        public const string MAX_SWING_FLEX = "SL_SWFTA";
        public const string FEEDBACK_SWP_SLIDER = "SL_SWUFDBCK";
        public const string FEEDBACK_VOLUME_SLIDER = "SL_VOL";
        public const string FEEDBACK_PITCH_SLIDER = "SL_PITCH";
        public const string FLEX_RES_SECURITY_MODE = "SL_SFTYF";
        public const string RA_CALIB_SLIDER = "SL_RACALIB";
        public const string MYBASE_IN_MYMODE_SLIDER = "SL_MYBASE";
        public const string MYGAIN_IN_MYMODE_SLIDER = "SL_MYGAIN";
        public const string APPDATA1_SLIDER = "SL_APPDATA1";
        public const string APPDATA2_SLIDER = "SL_APPDATA2";

        /// <summary>
        /// Id of the dump that contains the calibration info.
        /// </summary>
        public const int DUMP_DDD_ROLL_ID = 0;

        /// <summary>
        /// Id of the dump that contains the angle from the joint index.
        /// </summary>
        public const int DUMP_JOINT_ANGLE_ID = 9;

        /// <summary>
        /// Key for a mode change request. It is not a slider ID.
        /// </summary>
        public const string CHANGE_MODE = "CHANGE_MODE";
    }
}
