/*
 * A bindable status bar: three small labels in one horizontal row. The battery and connection
 * properties all lead into Update, which rebuilds both the battery label and the connection label.
 * The text properties write straight to the middle label. The constructor calls Update once, so
 * the bar shows its default state before any binding sets a value.
 */
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.CompositeControls
{
    /// <summary>
    /// The connection state a status bar shows.
    /// </summary>
    public enum StatusBarState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// A bar at the bottom of a page with the device's battery (level and charging), a text and
    /// the connection state.
    /// </summary>
    public class OBStatusBar : ContentView
    {
        /// <summary>
        /// BatteryIsCharging, BatteryPercentage and ConnectionState each call Update, because the
        /// battery label depends on all three.
        /// </summary>
        public static readonly BindableProperty BatteryIsChargingProperty = BindableProperty.Create(nameof(BatteryIsCharging),
            typeof(bool), typeof(OBStatusBar), false, propertyChanged: (b, o, n) => ((OBStatusBar)b).Update());

        public static readonly BindableProperty BatteryPercentageProperty = BindableProperty.Create(nameof(BatteryPercentage),
            typeof(int), typeof(OBStatusBar), 0, propertyChanged: (b, o, n) => ((OBStatusBar)b).Update());

        /// <summary>
        /// Text, TextColor and TextFontAttributes affect only textLabel, so they set it directly
        /// instead of going through Update.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(OBStatusBar), null, propertyChanged: (b, o, n) => ((OBStatusBar)b).textLabel.Text = (string)n);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color),
            typeof(OBStatusBar), OBCorporateStandards.OboGrey, propertyChanged: (b, o, n) => ((OBStatusBar)b).textLabel.TextColor = (Color)n);

        public static readonly BindableProperty TextFontAttributesProperty = BindableProperty.Create(nameof(TextFontAttributes),
            typeof(FontAttributes), typeof(OBStatusBar), FontAttributes.None,
            propertyChanged: (b, o, n) => ((OBStatusBar)b).textLabel.FontAttributes = (FontAttributes)n);

        public static readonly BindableProperty ConnectionStateProperty = BindableProperty.Create(nameof(ConnectionState),
            typeof(StatusBarState), typeof(OBStatusBar), StatusBarState.Disconnected, propertyChanged: (b, o, n) => ((OBStatusBar)b).Update());

        /// <summary>
        /// The labels are created by field initializers, so they exist before the constructor runs
        /// and before any propertyChanged callback can reach them.
        /// </summary>
        private readonly OBLabel batteryLabel = new OBLabel { Type = OBLabel.LabelType.SmallText };
        /// <summary>
        /// CenterAndExpand lets the text take the spare width. This pushes the battery label to the
        /// left edge and the connection label to the right edge.
        /// </summary>
        private readonly OBLabel textLabel = new OBLabel { Type = OBLabel.LabelType.SmallText, HorizontalOptions = LayoutOptions.CenterAndExpand };
        private readonly OBLabel connectionLabel = new OBLabel { Type = OBLabel.LabelType.SmallText };

        public OBStatusBar()
        {
            BackgroundColor = OBCorporateStandards.OboGreyBrown20;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 4),
                Children = { batteryLabel, textLabel, connectionLabel }
            };
            // With the defaults (Disconnected, 0, not charging), the battery label is hidden and
            // the connection label reads "Disconnected".
            Update();
        }

        public bool BatteryIsCharging
        {
            get => (bool)GetValue(BatteryIsChargingProperty);
            set => SetValue(BatteryIsChargingProperty, value);
        }

        public int BatteryPercentage
        {
            get => (int)GetValue(BatteryPercentageProperty);
            set => SetValue(BatteryPercentageProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public FontAttributes TextFontAttributes
        {
            get => (FontAttributes)GetValue(TextFontAttributesProperty);
            set => SetValue(TextFontAttributesProperty, value);
        }

        public StatusBarState ConnectionState
        {
            get => (StatusBarState)GetValue(ConnectionStateProperty);
            set => SetValue(ConnectionStateProperty, value);
        }

        /// <summary>
        /// The battery is shown only while connected, with a mark while it charges.
        /// </summary>
        private void Update()
        {
            // Example: Connected, 80 and charging shows "80 % ⚡". The battery text is built even
            // while the label is hidden, so it is already current when the connection comes up.
            var connected = ConnectionState == StatusBarState.Connected;
            batteryLabel.IsVisible = connected;
            batteryLabel.Text = BatteryPercentage + " %" + (BatteryIsCharging ? " \u26A1" : "");
            // The enum name is shown as it stands, for example "Connecting".
            connectionLabel.Text = ConnectionState.ToString();
        }
    }
}
