using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// A label styled by its <see cref="Type"/>.
    /// </summary>
    public class OBLabel : Label
    {
        /// <summary>
        /// The text styles. The XAML names and the renderer's names of one style share a value:
        /// the text styles (shown in Georgia) are NormalText, SmallText and SmallerText.
        /// </summary>
        public enum LabelType
        {
            NormalText,
            SmallText,
            SmallerText,
            Title,
            Headline,
            SubHeadline,
            Value,
            Error,
            Default = NormalText,
            Body = NormalText,
            Text = NormalText,
            Normal = NormalText,
            Message = NormalText,
            Description = NormalText,
            Small = SmallText,
            Hint = SmallText,
            Caption = SmallerText,
            Header = Title,
            Subtitle = SubHeadline
        }

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(LabelType),
            typeof(OBLabel), LabelType.Default, propertyChanged: (b, o, n) => ((OBLabel)b).ApplyType((LabelType)o, (LabelType)n));

        public OBLabel()
        {
            ApplyType(LabelType.Default, LabelType.Default);
        }

        public LabelType Type
        {
            get => (LabelType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        /// <summary>
        /// The font size of a style.
        /// </summary>
        private static double FontSizeOf(LabelType type)
        {
            switch (type)
            {
                case LabelType.Title: return 24;
                case LabelType.Headline: return 20;
                case LabelType.SubHeadline: return 17;
                case LabelType.SmallText: return 12;
                case LabelType.SmallerText: return 10;
                default: return OBCorporateStandards.DefaultLabelFontSize;
            }
        }

        /// <summary>
        /// Sets the style's size, unless a size of its own was given, and the error colour.
        /// </summary>
        private void ApplyType(LabelType oldType, LabelType newType)
        {
            if (!IsSet(FontSizeProperty) || FontSize == FontSizeOf(oldType)) FontSize = FontSizeOf(newType);
            if (newType == LabelType.Error) TextColor = OBCorporateStandards.OboOrange;
            if (newType == LabelType.Title || newType == LabelType.Headline || newType == LabelType.Value) FontAttributes = FontAttributes.Bold;
        }
    }
}
