using System.Collections;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Dialogs
{
    /// <summary>
    /// The frame of the dialogs the service builds: a dimmed backdrop with a white box.
    /// </summary>
    internal abstract class StandardDialog : ContentView, IOBDialog
    {
        protected readonly StackLayout Box = new StackLayout { Margin = new Thickness(20), Padding = new Thickness(10), Spacing = 15, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center };

        protected StandardDialog()
        {
            BackgroundColor = OBCorporateStandards.OboBusyBackground;
            Content = Box;
        }

        public event DialogResultEventHandler DialogResultAvailable;

        public void OnDialogResultAvailable(DialogResult result) => DialogResultAvailable?.Invoke(result);

        protected Button AddButton(string text, DialogResult result, bool main)
        {
            Button button = main ? (Button)new OBButton { Text = text } : new OBTextButton { Text = text };
            button.Clicked += (s, e) => OnDialogResultAvailable(result);
            Box.Children.Add(button);
            return button;
        }
    }

    /// <summary>
    /// A message with a headline, an optional image and up to two buttons: ok answers Ok, cancel
    /// answers Cancel. The ok button is the green one unless the colours are swapped. A close
    /// button and, unless modal, a tap on the backdrop answer Cancel too.
    /// </summary>
    internal class MessageDialog : StandardDialog
    {
        public MessageDialog(string headline, string message, string imagePath, string okText, string cancelText,
            bool swapButtonColors, bool showCloseButton, bool isModal, DialogMessageType messageType)
        {
            if (showCloseButton) AddButton("\u00D7", DialogResult.Cancel, false).HorizontalOptions = LayoutOptions.End;
            if (!string.IsNullOrEmpty(headline))
            {
                Box.Children.Add(new OBLabel
                {
                    Type = OBLabel.LabelType.Headline,
                    Text = headline,
                    TextColor = messageType == DialogMessageType.Warning ? OBCorporateStandards.OboOrange : OBCorporateStandards.OboGreyBrown
                });
            }
            if (!string.IsNullOrEmpty(imagePath)) Box.Children.Add(new Image { Source = ImageSource.FromFile(imagePath) });
            if (!string.IsNullOrEmpty(message)) Box.Children.Add(new OBLabel { Type = OBLabel.LabelType.Body, Text = message });
            if (okText != null) AddButton(okText, DialogResult.Ok, !swapButtonColors);
            if (cancelText != null) AddButton(cancelText, DialogResult.Cancel, swapButtonColors);
            if (!isModal)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => OnDialogResultAvailable(DialogResult.Cancel);
                GestureRecognizers.Add(tap);
            }
        }
    }

    /// <summary>
    /// A list to pick one item from: confirm answers Ok with <see cref="SelectedItem"/>, abort answers Cancel.
    /// </summary>
    internal class SelectionDialog : StandardDialog
    {
        private readonly ListView list;

        public SelectionDialog(IEnumerable items, string headline, string confirmText, string abortText, object selectedItem, string displayPath)
        {
            Box.Children.Add(new OBLabel { Type = OBLabel.LabelType.Headline, Text = headline });
            var template = new DataTemplate(typeof(TextCell));
            template.SetBinding(TextCell.TextProperty, displayPath ?? ".");
            list = new ListView { ItemsSource = items, ItemTemplate = template, SelectedItem = selectedItem };
            Box.Children.Add(list);
            AddButton(confirmText, DialogResult.Ok, true);
            AddButton(abortText, DialogResult.Cancel, false);
        }

        public object SelectedItem => list.SelectedItem;
    }
}
