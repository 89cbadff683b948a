using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    /// <summary>
    /// One shared instance serves every button; it finds the renderer through the view's Tag.
    /// </summary>
    class OBButtonTouchListener : Java.Lang.Object, View.IOnTouchListener
	{
		public static readonly System.Lazy<OBButtonTouchListener> Instance = new System.Lazy<OBButtonTouchListener>(() => new OBButtonTouchListener());

		public bool OnTouch(View v, MotionEvent e)
		{
			var renderer = v.Tag as ButtonRenderer;
			if (renderer != null && e.Action == MotionEventActions.Down)
			{
				renderer.Control.Background = new ColorDrawable(OBCorporateStandards.OboGreenSelected.ToAndroid());
			}

			else if (renderer != null && e.Action == MotionEventActions.Up)
			{
				renderer.Control.Background = new ColorDrawable(OBCorporateStandards.OboGreen.ToAndroid());


				Rect r = new Rect();
				v.GetDrawingRect(r);
				// A click is sent only if the finger is lifted inside the view bounds, so dragging
				// off the button cancels it.
				if (r.Contains((int)e.GetX(), (int)e.GetY()))
				{
					var button = (OBButton)renderer.Element;
					button?.SendClick();
					// Consumed, so the native click does not send Clicked a second time.
					return true;
				}

			}

			// A cancelled touch (e.g. taken over by a scrolling parent) ends the press without a click.
			else if (renderer != null && e.Action == MotionEventActions.Cancel)
			{
				renderer.Control.Background = new ColorDrawable(OBCorporateStandards.OboGreen.ToAndroid());
			}

			// Otherwise returning false lets the native view keep handling the touch as usual.
			return false;
		}
	}
}
