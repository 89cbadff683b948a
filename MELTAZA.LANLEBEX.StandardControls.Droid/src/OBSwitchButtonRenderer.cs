/*
 * Turns an image into a toggle. Each finger-down on the native image flips the OBSwitchImage's
 * IsSelected and swaps its Source between SwitchActive.png and SwitchInactive.png, both loaded
 * from the assembly that holds OBSwitchImage.
 */
using System;
using Android.Content;
using MELTAZA.LANLEBEX.StandardControls.Droid.Controls;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
	internal class OBSwitchButtonRenderer : Xamarin.Forms.Platform.Android.ImageRenderer
    {
        public OBSwitchButtonRenderer(Context context) : base(context) 
            {}

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);

			if (Control != null && e.OldElement == null)
			{
				// Added once, when the first element attaches. Element is read at touch time, so a
				// later element gets the same behavior.
				Control.Touch += (object sender, Android.Views.View.TouchEventArgs args) =>
				{
                     if (Control != null && args.Event.Action == Android.Views.MotionEventActions.Down)
					{
                        var image = (OBSwitchImage)Element;
                        image.IsSelected = !image.IsSelected;
						if (image.IsSelected)
						{
                            image.Source = MELTAZA.LANLEBEX.StandardControls.Helper.GetImageSourceFromAssembly("SwitchActive.png", typeof(OBSwitchImage));
						}
						else
						{
                            image.Source = MELTAZA.LANLEBEX.StandardControls.Helper.GetImageSourceFromAssembly("SwitchInactive.png", typeof(OBSwitchImage));
						}
					}
				};


			}
        }
    }
}
