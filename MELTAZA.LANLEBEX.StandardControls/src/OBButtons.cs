using MELTAZA.LANLEBEX.StandardControls.Common;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// The green main button.
    /// </summary>
    public class OBButton : Button
    {
        public OBButton()
        {
            BackgroundColor = OBCorporateStandards.OboGreen;
            TextColor = OBCorporateStandards.OboWhite;
        }

        /// <summary>
        /// Clicks the button as a touch released on it does.
        /// </summary>
        public void SendClick()
        {
            SendClicked();
        }
    }

    /// <summary>
    /// A button shown as text only; dimmed while pressed.
    /// </summary>
    public class OBTextButton : Button, IOBTouchElement
    {
        /// <summary>
        /// The text colour styles.
        /// </summary>
        public enum ColorStyles
        {
            Default,
            Green
        }

        public static readonly BindableProperty TextAlignmentProperty = BindableProperty.Create(nameof(TextAlignment),
            typeof(OBTextAlignment), typeof(OBTextButton), OBTextAlignment.Center);

        public static new readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode),
            typeof(ObLineBreakMode), typeof(OBTextButton), ObLineBreakMode.WordWrap);

        public static readonly BindableProperty ColorStyleProperty = BindableProperty.Create(nameof(ColorStyle),
            typeof(ColorStyles), typeof(OBTextButton), ColorStyles.Default,
            propertyChanged: (b, o, n) => ((OBTextButton)b).TextColor = (ColorStyles)n == ColorStyles.Green ? OBCorporateStandards.OboGreen : OBCorporateStandards.OboGreyBrown);

        public OBTextButton()
        {
            BackgroundColor = Color.Transparent;
            TextColor = OBCorporateStandards.OboGreyBrown;
        }

        public OBTextAlignment TextAlignment
        {
            get => (OBTextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public new ObLineBreakMode LineBreakMode
        {
            get => (ObLineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        public ColorStyles ColorStyle
        {
            get => (ColorStyles)GetValue(ColorStyleProperty);
            set => SetValue(ColorStyleProperty, value);
        }

        void IOBTouchElement.OnTouchStarted() => Opacity = 0.5;

        /// <summary>
        /// Ends the pressed look; a touch released on the button clicks it (the renderer's touch
        /// handler consumes the touch, so the native button does not).
        /// </summary>
        void IOBTouchElement.OnTouchStopped(bool clicked)
        {
            Opacity = 1;
            if (clicked) SendClicked();
        }
    }

    /// <summary>
    /// An image button that shows <see cref="ToggleImageSource"/> while it is pressed.
    /// </summary>
    public class OBImageButton : ImageButton
    {
        public static readonly BindableProperty ToggleImageSourceProperty = BindableProperty.Create(nameof(ToggleImageSource),
            typeof(ImageSource), typeof(OBImageButton));

        private ImageSource releasedSource;

        public OBImageButton()
        {
            BackgroundColor = Color.Transparent;
            Pressed += (s, e) =>
            {
                if (ToggleImageSource == null) return;
                releasedSource = Source;
                ((IElementController)this).SetValueFromRenderer(SourceProperty, ToggleImageSource);
            };
            Released += (s, e) =>
            {
                if (ToggleImageSource == null) return;
                ((IElementController)this).SetValueFromRenderer(SourceProperty, releasedSource);
            };
        }

        public ImageSource ToggleImageSource
        {
            get => (ImageSource)GetValue(ToggleImageSourceProperty);
            set => SetValue(ToggleImageSourceProperty, value);
        }
    }
}
