/*
 * Feeds the raw touches of a native stack layout to an OBTouchController built for its element.
 * Begin, move and end are reported with the touch point and the view's pixel size.
 */
using MELTAZA.LANLEBEX.StandardControls.Common;
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class OBClickableStackLayoutRenderer : VisualElementRenderer<StackLayout>
	{
		private OBTouchController touchCtrl = null;

		public OBClickableStackLayoutRenderer(Context context) : base(context) {}

		protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				var view = e.NewElement as OBClickableStackLayout;
				// View is null when the element is not an OBClickableStackLayout, since the cast
				// uses 'as'.
				touchCtrl = new OBTouchController(view);
			}

		}

		public override bool OnTouchEvent(MotionEvent ev)
		{
			base.OnTouchEvent(ev);

			switch (ev.Action)
			{
				case MotionEventActions.Down:
					touchCtrl.TouchesBegan();
					break;
				case MotionEventActions.Move:
					touchCtrl.TouchesMoved((int)ev.GetX(), (int)ev.GetY(), Width, Height);
					break;
				case MotionEventActions.Up:  case MotionEventActions.Cancel:
					touchCtrl.TouchesEnded((int)ev.GetX(), (int)ev.GetY(), Width, Height, false);
					break;
			}

			// Returning true for every action, Down included, keeps the rest of the gesture coming
			// to this view.
			return true;
		}
	}
}
