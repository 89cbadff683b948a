/*
 * Pairs each row of the data overview with a numeric ID and a translation key. The IDs run from 0
 * to 19 with no gaps or repeats, one per _Key constant. Each key must exist in the translation
 * source, and a new row needs both a new unique ID and a key. Renumbering an ID changes which row
 * any lookup by that number finds.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    /// <summary>
    /// The key constants for the data overview page.
    /// The key is used to get translation from i18n-service
    /// </summary>
    public static class DataOverviewKeys
    {
        /// <summary>
        /// IDs 0 to 3 cover the device name, cockpit language, overall step count and last service
        /// date, none of which has a slider constant in PelbedorDeviceDriverConstants.
        /// </summary>
        public const int DeviceName_ID = 0;
        public const string DeviceName_Key = "lbl_component_name";
        public const int CockpitLanguage_ID = 1;
        public const string CockpitLanguage_Key = "lbl_cockpit_app_language";
        public const int OverallStepCount_ID = 2;
        public const string OverallStepCount_Key = "lbl_overview_steps_overall";
        public const int LastServiceDate_ID = 3;
        public const string LastServiceDate_Key = "lbl_overview_last_service";
        /// <summary>
        /// IDs 4 to 9 are the user body parameters; IUserInformationModel holds them as Slider
        /// values, except Bilateral, which is a bool.
        /// </summary>
        public const int BodyHeight_ID = 4;
        public const string BodyHeight_Key = "ph_body_height";
        public const int BodyWeight_ID = 5;
        public const string BodyWeight_Key = "ph_body_weight";
        public const int KneeExtensionAngle_ID = 6;
        public const string KneeExtensionAngle_Key = "lbl_knee_extension_angle";
        public const int FrontAngle_ID = 7;
        public const string FrontAngle_Key = "lbl_frontal_joint_angle";
        public const int KneeToGroundDistance_ID = 8;
        public const string KneeToGroundDistance_Key = "ph_knee_ground_distance";
        public const int BilateralFunction_ID = 9;
        public const string BilateralFunction_Key = "str_bilateral";
        /// <summary>
        /// The slider-based entries from here on map to slider IDs in PelbedorDeviceDriverConstants.
        /// </summary>
        public const int StancePhaseFlexResistance_ID = 10;
        public const string StancePhaseFlexResistance_Key = "sldr_flexion_resistance";
        public const int SittingFunction_ID = 11;
        public const string SittingFunction_Key = "lbl_sitting_function";
        public const int StandingFunction_ID = 12;
        public const string StandingFunction_Key = "lbl_standing_function";
        public const int YieldingFlexionResistance_ID = 13;
        public const string YieldingFlexionResistance_Key = "sldr_yielding_flexion_resistance";
        public const int ExtensionResistance_ID = 14;
        public const string ExtensionResistance_Key = "sldr_extension_resistance";
        public const int MaxSwingFlexionAngle_ID = 15;
        public const string MaxSwingFlexionAngle_Key = "sldr_maximum_swing_phase_flexion";
        public const int FeedbackSwpEnabled_ID = 16;
        public const string FeedbackSwpEnabled_Key = "lbl_acoustic_feedback_during_swing_phase";
        public const int FeedbackVolume_ID = 17;
        public const string FeedbackVolume_Key = "sldr_signal_volume";
        public const int FeedbackPitch_ID = 18;
        public const string FeedbackPitch_Key = "sldr_signal_frequency";
        public const int FlexionResistanceInSecurityMode_ID = 19;
        public const string FlexionResistanceInSecurityMode_Key = "sldr_safe_mode_flexion_resistance";
    }
}
