/*
 * A tile for one mode: its bindable properties hold the mode's id, image, heading, body text,
 * active state, "my mode" flag and tap command. OnPropertyChanged copies each changed value onto
 * the matching child view and switches the tile between its active and inactive look. When the
 * tile is a "my mode" tile, it also shows the two sliders and their labels, and lets the active
 * state decide both slider input and whether the tile can be tapped. The ModeId becomes the tap
 * recognizer's CommandParameter, so a tap sends the tile's id.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Controls
{
    public partial class MyModesTile : StackLayout
    {
        public static readonly BindableProperty ModeIdProperty = BindableProperty.Create(nameof(ModeId), typeof(int), typeof(MyModesTile), 0);
        public int ModeId
        {
            get => (int)GetValue(ModeIdProperty);
            set => SetValue(ModeIdProperty, value);
        }

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(MyModesTile), null);
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly BindableProperty HeadingTextProperty = BindableProperty.Create(nameof(HeadingText), typeof(string), typeof(MyModesTile), string.Empty);
        public string HeadingText
        {
            get => (string)GetValue(HeadingTextProperty);
            set => SetValue(HeadingTextProperty, value);
        }

        public static readonly BindableProperty BodyTextProperty = BindableProperty.Create(nameof(BodyText), typeof(string), typeof(MyModesTile), string.Empty);
        public string BodyText
        {
            get => (string)GetValue(BodyTextProperty);
            set => SetValue(BodyTextProperty, value);
        }

        public static readonly BindableProperty IsModeActiveProperty = BindableProperty.Create(nameof(IsModeActive), typeof(bool), typeof(MyModesTile), false);
        public bool IsModeActive
        {
            get => (bool)GetValue(IsModeActiveProperty);
            set => SetValue(IsModeActiveProperty, value);
        }

        public static readonly BindableProperty IsMyModeProperty = BindableProperty.Create(nameof(IsMyMode), typeof(bool), typeof(MyModesTile), false);
        public bool IsMyMode
        {
            get => (bool)GetValue(IsMyModeProperty);
            set => SetValue(IsMyModeProperty, value);
        }
        
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(MyModesTile), null);
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
        public MyModesTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each branch compares propertyName with one bindable property's name, so a single call
        /// updates only the child views that belong to that property. The base call comes first so
        /// other listeners still see the change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ImageSourceProperty.PropertyName)
            {
                MyModeImage.Source = ImageSource;
            }

            if (propertyName == HeadingTextProperty.PropertyName)
            {
                HeadingTextLabel.Text = HeadingText;
            }

            if (propertyName == BodyTextProperty.PropertyName)
            {
                BodyTextLabel.Text = BodyText;
            }

            if (propertyName == IsModeActiveProperty.PropertyName)
            {
                ActiveModeImage.IsVisible = IsModeActive;

                // Active tiles get a white background at full opacity, and inactive tiles get a
                // cream background at half opacity, so a tile whose active flag drops to false
                // fades to 0.5.
                if (IsModeActive)
                {
                    MyModesFrame.BackgroundColor = MELTAZA.LANLEBEX.StandardControls.OBCorporateStandards.GetColorByObColor(MELTAZA.LANLEBEX.StandardControls.OBColor.White);
                    MyModesTileStack.Opacity = 1;
                }
                else
                {
                    MyModesFrame.BackgroundColor = MELTAZA.LANLEBEX.StandardControls.OBCorporateStandards.GetColorByObColor(MELTAZA.LANLEBEX.StandardControls.OBColor.Cream);
                    MyModesTileStack.Opacity = 0.5;
                }

                // This return leaves the whole method, so the slider and gesture steps below only
                // run when IsMyMode is already true at the moment IsModeActive changes. If
                // IsMyMode is set afterwards, these steps do not run until IsModeActive changes
                // again.
                if(!IsMyMode)
                {
                    return;
                }
                
                // An inactive tile's sliders ignore touches, so they cannot be dragged until the
                // mode is active.
                MyBaseSlider.InputTransparent = !IsModeActive;
                MyGainSlider.InputTransparent = !IsModeActive;

                // Clear removes every recognizer on the stack. Because of that, the inactive
                // branch can use an empty list as its sign that the tap recognizer is missing.
                if (IsModeActive)
                {
                    // Remove gesture recognizers on active mode slider card, DISABLES TAP
                    MyModesTileStack.GestureRecognizers.Clear();
                }
                else
                {
                    // Re-add gesture recognizers on inactive mode slider card, ENABLES TAP
                    if (MyModesTileStack.GestureRecognizers.Count == 0)
                    {
                        // Adding only when the list is empty stops repeated active-to-inactive
                        // switches from stacking several copies of the same recognizer.
                        MyModesTileStack.GestureRecognizers.Add(this.TapGestureRecognizer);
                    }
                }
            }

            if (propertyName == IsMyModeProperty.PropertyName)
            {
                // A false value returns without hiding anything, so the separator, sliders and
                // labels keep whatever visibility they already have.
                if (IsMyMode == false)
                {
                    return;
                }

                SeparatorLine.IsVisible = true;

                MyBaseSlider.IsVisible = true;
                MyGainSlider.IsVisible = true;
                MyGainSliderLabel.IsVisible = true;
                MyBaseSliderLabel.IsVisible = true;  
            }

            // The tapped tile's ModeId becomes the command parameter, so a handler can tell which
            // mode was tapped, for example mode 3 passes 3.
            if (propertyName == ModeIdProperty.PropertyName)
            {   
                this.TapGestureRecognizer.CommandParameter = ModeId;
            }
        }
    }
}
