namespace PELBEDOR.Droid
{
    /// <summary>
    /// The ids of the app's Android resources (Resources/), with the library ids it uses at the
    /// library's values.
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020100;
            public const int SplashscreenBackgroundPortrait = 0x7f020101;
        }

        public partial class Id
        {
            public const int textViewTitle = MELTAZA.LANLEBEX.StandardControls.Droid.Resource.Id.textViewTitle;
        }
    }
}
