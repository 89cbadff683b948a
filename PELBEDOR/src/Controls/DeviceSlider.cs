using Xamarin.Forms;

namespace PELBEDOR.Controls
{
    /// <summary>
    /// A slider for a device value: <see cref="Act"/> is bound two-way to the view model, whose
    /// setter sends it to the device, and <see cref="Min"/> and <see cref="Max"/> give the range.
    /// Only the user's moves are written back: a range that arrives before its value clamps the
    /// shown value without writing it (a plain Slider's Value binding would send the clamped value).
    /// </summary>
    public class DeviceSlider : Slider
    {
        public static readonly BindableProperty ActProperty = BindableProperty.Create(nameof(Act), typeof(double), typeof(DeviceSlider), 0d, BindingMode.TwoWay,
            propertyChanged: (slider, oldValue, newValue) => ((DeviceSlider)slider).Show(ValueProperty, newValue));

        public static readonly BindableProperty MinProperty = BindableProperty.Create(nameof(Min), typeof(double), typeof(DeviceSlider), 0d,
            propertyChanged: (slider, oldValue, newValue) => ((DeviceSlider)slider).Show(MinimumProperty, newValue));

        public static readonly BindableProperty MaxProperty = BindableProperty.Create(nameof(Max), typeof(double), typeof(DeviceSlider), 1d,
            propertyChanged: (slider, oldValue, newValue) => ((DeviceSlider)slider).Show(MaximumProperty, newValue));

        private bool showing;

        public double Act
        {
            get => (double)GetValue(ActProperty);
            set => SetValue(ActProperty, value);
        }

        public double Min
        {
            get => (double)GetValue(MinProperty);
            set => SetValue(MinProperty, value);
        }

        public double Max
        {
            get => (double)GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        /// <summary>Sets the slider's own property, then shows Act within the range, writing nothing back.</summary>
        private void Show(BindableProperty property, object value)
        {
            showing = true;
            SetValue(property, value);
            Value = Act;
            showing = false;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Value) && !showing)
            {
                Act = Value;
            }
        }
    }
}
