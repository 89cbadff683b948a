// Stand-in for SfTextInputLayout of the Syncfusion Xamarin.Forms package (not served here): a Forms layout showing a hint, the input view and an error text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>
    /// Text style of the hint, helper and error labels.
    /// </summary>
    public class LabelStyle
    {
        public double FontSize { get; set; } = -1;
    }

    /// <summary>
    /// Shows the hint above the input view and, while HasError is set, the error text below it, on
    /// a container of its own background colour.
    /// </summary>
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout), null, propertyChanged: OnInputViewChanged);
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: OnLayoutPropertyChanged);
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), null, propertyChanged: OnLayoutPropertyChanged);
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false, propertyChanged: OnLayoutPropertyChanged);
        public static readonly BindableProperty ContainerBackgroundColorProperty = BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default, propertyChanged: OnLayoutPropertyChanged);

        private readonly Label hintLabel = new Label();
        private readonly Label errorLabel = new Label { TextColor = Color.Red };
        private readonly StackLayout container = new StackLayout { Spacing = 2 };
        private LabelStyle errorLabelStyle = new LabelStyle();

        public SfTextInputLayout()
        {
            container.Children.Add(hintLabel);
            container.Children.Add(errorLabel);
            Content = container;
            UpdateLayout();
        }

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public Color ContainerBackgroundColor
        {
            get => (Color)GetValue(ContainerBackgroundColorProperty);
            set => SetValue(ContainerBackgroundColorProperty, value);
        }

        public LabelStyle ErrorLabelStyle
        {
            get => errorLabelStyle;
            set
            {
                errorLabelStyle = value ?? new LabelStyle();
                UpdateLayout();
            }
        }

        /// <summary>
        /// Unlike Syncfusion's SfTextInputLayout, which applies HelperLabelStyle to its helper
        /// text, this stub only stores the style and nothing drawn uses it.
        /// </summary>
        public LabelStyle HelperLabelStyle { get; set; } = new LabelStyle();

        /// <summary>
        /// Puts the new input view between the hint and the error text.
        /// </summary>
        private static void OnInputViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (SfTextInputLayout)bindable;
            if (oldValue is View oldView)
                layout.container.Children.Remove(oldView);
            if (newValue is View newView)
                layout.container.Children.Insert(1, newView);
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfTextInputLayout)bindable).UpdateLayout();
        }

        private void UpdateLayout()
        {
            hintLabel.Text = Hint;
            hintLabel.IsVisible = !string.IsNullOrEmpty(Hint);
            errorLabel.Text = ErrorText;
            errorLabel.IsVisible = HasError && !string.IsNullOrEmpty(ErrorText);
            // Only a positive FontSize in the error style is applied; the LabelStyle default of -1
            // leaves the error label's own size, and the red colour is fixed in the constructor.
            if (errorLabelStyle.FontSize > 0)
                errorLabel.FontSize = errorLabelStyle.FontSize;
            container.BackgroundColor = ContainerBackgroundColor;
        }
    }
}
