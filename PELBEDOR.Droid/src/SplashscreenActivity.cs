/*
 * Defines the launcher splash activity, which configures the shared splash screen base with the
 * main activity type, title, tag line, logo colour and background images. After the base layout is
 * built, it restyles the title text view so that one character is drawn superscripted at half
 * size.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text.Style;
using Android.Text;
using Android.Widget;
using Java.Lang;
using MELTAZA.LANLEBEX.StandardControls.Droid;
using MELTAZA.LANLEBEX.StandardControls;

namespace PELBEDOR.Droid
{
    /// <summary>
    /// NoHistory removes the splash from the back stack once it is left, so pressing back from the
    /// main activity does not return here.
    /// </summary>
    [Activity(
    Name = "com.evvodor.prosthetics.ll.cbracesetup.SplashScreen",
        Label = "C-Brace Setup",
        Icon = "@drawable/icon",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        Theme = "@style/MainTheme",
        NoHistory = true)]
    public class SplashscreenActivity : SplashscreenBaseActivity
    {
        public SplashscreenActivity() : base()
        {
            // The base class uses this type to know which activity to launch after the splash.
            MainActivityType = typeof(MainActivity);
            Title = "C-Brace® Setup";
            TagLine = "Setup app for practitioners";
            EvvodorLogoColor = OBCorporateStandards.OboLogoBlue;
            BackgroundImagePortraitResId = Resource.Drawable.SplashscreenBackgroundPortrait;
            BackgroundImageLandscapeResId = Resource.Drawable.SplashscreenBackgroundPortrait;
           
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout is only available after base.OnCreate has run, so the lookup has to
            // follow it.
            var tv = FindViewById<TextView>(Resource.Id.textViewTitle); 

            SpannableString ss = new SpannableString(Title);
           
            // The span covers index 7 to 8 of Title, which is the "®" character, and both spans
            // use those same bounds. Changing Title moves that character and requires new indices.
            ss.SetSpan(new SuperscriptSpan(), 7, 8, 0);

            ss.SetSpan(new RelativeSizeSpan(0.5f), 7, 8, 0);
            tv.TextFormatted = ss;
        }
    }
}
