/*
 * Shows an OBSwitch as a custom SwitchButton drawn with drawables from the app resources. Its
 * checked state and the element's IsToggled are kept equal in both directions.
 */
using Android.Content;
using Android.Widget;
using MELTAZA.LANLEBEX.StandardControls.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Switch = Android.Widget.Switch;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class OBSwitchRenderer : ViewRenderer<OBSwitch, CompoundButton>, CompoundButton.IOnCheckedChangeListener
    {
        public OBSwitchRenderer(Context context) : base(context) {}

        /// <summary>
        /// A user toggle reaches the element through SetValueFromRenderer. The property change that
        /// follows sets Checked to the value it already has, which fires no second check change, so
        /// the two sides do not loop.
        /// </summary>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            ((IElementController) Element).SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, isChecked);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<OBSwitch> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                var switchButton = new SwitchButton(Context);
                switchButton.SetAnimationDuration(300);
                switchButton.SetBackDrawableRes(Resource.Drawable.ios_back_drawable);
                switchButton.SetThumbDrawableRes(Resource.Drawable.ios_thumb_selector);
                switchButton.SetThumbMargin(-5.0f, -2.5f, -5.0f, -8.0f);
                SetNativeControl(switchButton);
            }

            if (e.NewElement != null)
            {
                Control.SetOnCheckedChangeListener(this);
            }
            else
            {
                // Without an element the listener is removed, so toggles no longer write anywhere.
                Control.SetOnCheckedChangeListener(null);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            
            // Runs for every property change, not only for IsToggled.
            Control.Checked = Element.IsToggled;
        }
    }
}
