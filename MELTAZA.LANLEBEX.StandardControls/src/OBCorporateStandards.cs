using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// The colours of the corporate palette, by name.
    /// </summary>
    public enum OBColor
    {
        White,
        Cream,
        ObColCarbo,
        ObColBrownishGrey,
        ObColGreyishBrown,
        Blue = ObColCarbo,
        Grey = ObColBrownishGrey,
        GreyBrown60 = ObColGreyishBrown
    }

    /// <summary>
    /// The corporate colours, fonts and sizes the controls and apps share.
    /// </summary>
    public static class OBCorporateStandards
    {
        public static readonly Color OboWhite = Color.White;
        public static readonly Color OboGrey = Color.FromHex("#6E6E6E");
        public static readonly Color OboOrange = Color.FromHex("#E87722");
        public static readonly Color OboGreen = Color.FromHex("#5C9A1B");
        public static readonly Color OboGreenSelected = Color.FromHex("#467614");
        public static readonly Color OboGreyBrown = Color.FromHex("#5B5047");
        public static readonly Color OboGreyBrown20 = Color.FromHex("#DEDCDA");
        public static readonly Color OboLogoBlue = Color.FromHex("#005CA9");
        public static readonly Color OboBusyBackground = Color.FromHex("#66000000");
        public static readonly Color TalvoraGrey = Color.FromHex("#8C8C8C");
        public static readonly Color TalvoraOrange = Color.FromHex("#F39200");

        public static readonly FontAttributes OboFontAttributeNone = FontAttributes.None;
        public static readonly FontAttributes OboFontAttributeBold = FontAttributes.Bold;

        public const float DefaultLabelFontSize = 14;
        public const string SubHeadlineFontFamily = "Arial";
        public const string SubHeadlineFontFamilyIOS = "Arial";

        /// <summary>
        /// The colour of a palette entry.
        /// </summary>
        public static Color GetColorByObColor(OBColor color)
        {
            switch (color)
            {
                case OBColor.Cream: return Color.FromHex("#F7F3EC");
                case OBColor.ObColCarbo: return Color.FromHex("#2B3A4A");
                case OBColor.ObColBrownishGrey: return Color.FromHex("#9D968F");
                case OBColor.ObColGreyishBrown: return Color.FromHex("#7D7369");
                default: return Color.White;
            }
        }
    }

    /// <summary>
    /// Horizontal text alignment of an <see cref="OBTextButton"/>; Start is Left.
    /// </summary>
    public enum OBTextAlignment
    {
        Center,
        Left,
        Right,
        Start = Left
    }

    /// <summary>
    /// How an <see cref="OBTextButton"/> wraps or truncates its text.
    /// </summary>
    public enum ObLineBreakMode
    {
        NoWrap,
        WordWrap,
        HeadTruncation,
        MiddleTruncation,
        TailTruncation
    }
}
