namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    /// <summary>
    /// The ids of this library's Android resources (Resources/).
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int button_background_spinner_up = 0x7f020000;
            public const int ios_back_drawable = 0x7f020001;
            public const int ios_thumb_selector = 0x7f020002;
        }

        public partial class Id
        {
            public const int imageViewBackground = 0x7f080000;
            public const int textViewTitle = 0x7f080001;
            public const int textViewTagLine = 0x7f080002;
        }

        public partial class Layout
        {
            public const int splashscreen = 0x7f0b0000;
        }

        public partial class Style
        {
            public const int SpinnerButtonStyle = 0x7f0e0000;
        }
    }
}
