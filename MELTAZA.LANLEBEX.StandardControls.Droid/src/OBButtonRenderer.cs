using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    internal class OBButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
	{
		public OBButtonRenderer(Context context) : base(context) {}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

			// Styling is applied once per native control, on first attachment, so it is not
			// reapplied when the element is swapped.
			if (Control != null && e.OldElement == null)
			{
				Control.Background = new ColorDrawable(OBCorporateStandards.OboGreen.ToAndroid());
				Control.SetAllCaps(false);
				Control.SetTextColor(OBCorporateStandards.OboWhite.ToAndroid());
				// A shared listener swaps the pressed colour and raises the click itself.
				Control.SetOnTouchListener(OBButtonTouchListener.Instance.Value);

				// Clearing the state list animator removes the default elevation and press
				// animation from API level 21 on, where state list animators exist.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				{
					Control.StateListAnimator = null;
				}

			}
		}
	}
}
