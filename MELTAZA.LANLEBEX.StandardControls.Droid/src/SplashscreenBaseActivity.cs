using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    /// <summary>
    /// The launcher's splash screen: shows the title, tag line and background image the app's
    /// subclass sets, notes the time it started, and starts <see cref="MainActivityType"/>.
    /// </summary>
    public class SplashscreenBaseActivity : Activity
    {
        /// <summary>
        /// When the splash screen was shown; the main activity keeps it up for a minimum time from here.
        /// </summary>
        public static DateTime StartupTime { get; private set; }

        /// <summary>
        /// The activity started after the splash screen.
        /// </summary>
        public Type MainActivityType { get; set; }

        public string TagLine { get; set; }

        /// <summary>
        /// The colour of the title.
        /// </summary>
        public Color EvvodorLogoColor { get; set; }

        public int BackgroundImagePortraitResId { get; set; }

        public int BackgroundImageLandscapeResId { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartupTime = DateTime.Now;

            SetContentView(Resource.Layout.splashscreen);
            var title = FindViewById<TextView>(Resource.Id.textViewTitle);
            title.Text = Title;
            title.SetTextColor(EvvodorLogoColor.ToAndroid());
            FindViewById<TextView>(Resource.Id.textViewTagLine).Text = TagLine;
            FindViewById<ImageView>(Resource.Id.imageViewBackground).SetImageResource(
                Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape ? BackgroundImageLandscapeResId : BackgroundImagePortraitResId);

            StartActivity(new Intent(this, MainActivityType));
        }
    }
}
