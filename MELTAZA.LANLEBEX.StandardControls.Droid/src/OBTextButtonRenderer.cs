/*
 * Restyles a native button for an OBTextButton and passes its raw touches to an OBTouchController.
 * On first attach it turns off all caps, applies alignment and line-break mode through Helper, and
 * uses Georgia when FontFamily asks for it. TextAlignment changes reapply the alignment.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MELTAZA.LANLEBEX.StandardControls.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class OBTextButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
    {
		private OBTouchController touchCtrl;
		private readonly Context context;

        public OBTextButtonRenderer(Context context) : base(context) {
			this.context = context;
		}

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				var view = e.NewElement as OBTextButton;
				// Made for every non-null new element, even when the setup below is skipped for a
				// renderer moving to another element.
				touchCtrl = new OBTouchController(view);
			}

			if (Control == null || e.OldElement != null)
				return;

            this.Control.SetAllCaps(false);
            this.SetAlignment();

			if (e.NewElement != null)
			{
				switch (e.NewElement.FontFamily)
				{
					case "Georgia":
						// The typeface is set only when the asset loaded; otherwise the control
						// keeps its current one.
						if (Fonts.GetGeorgia(context) != null)
						{
							this.Control.Typeface = Fonts.GetGeorgia(context);
						}
						break;
				}
			}

            // Subscribed only on first attach, so each touch reaches Control_Touch once.
            this.Control.Touch += Control_Touch;

        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

            base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == OBTextButton.TextAlignmentProperty.PropertyName)
			{
                SetAlignment();
			}

		}

        void SetAlignment()
        {
            var element = this.Element as OBTextButton;
           
			if (element == null || Control == null)
				return;

            Control.SetPadding(0, 0, 0, 0);
            // Example: Left gives Left | CenterVertical, so the text sits on the left edge and is
            // centered top to bottom.
            Control.Gravity = Helper.ToDroidTextAlignment(element.TextAlignment) | GravityFlags.CenterVertical;
            Helper.ToDroidLineBreakMode(Control, element.LineBreakMode);
        }

        void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    touchCtrl.TouchesBegan();
                    break;
                case MotionEventActions.Move:
                    touchCtrl.TouchesMoved((int)e.Event.GetX(), (int)e.Event.GetY(), Width, Height);
                    break;
                // Up and Cancel both end the touch, passing the lift point and the view's pixel
                // size.
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    touchCtrl.TouchesEnded((int)e.Event.GetX(), (int)e.Event.GetY(), Width, Height, false);
                    break;
                default:
                    System.Diagnostics.Debug.WriteLine("unknown touch event: " + e.Event.Action.ToString());
                    break;
            }
        }
    }
}
