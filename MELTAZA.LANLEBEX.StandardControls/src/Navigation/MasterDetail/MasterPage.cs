using System.Collections.Generic;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail
{
    /// <summary>
    /// A menu line: a text button that shows the page of <see cref="PageKey"/>. A disabled line
    /// does nothing when tapped.
    /// </summary>
    public class SelectionLine : OBTextButton
    {
        public SelectionLine(string pageKey, string title)
        {
            PageKey = pageKey;
            Text = title;
            TextAlignment = OBTextAlignment.Left;
        }

        public string PageKey { get; }

        public string Title
        {
            get => Text;
            set => Text = value;
        }
    }

    /// <summary>
    /// The menu of a master-detail app: a label per section, then the section's lines.
    /// </summary>
    public class MasterPage : ContentPage
    {
        public MasterPage(MasterDetailNavigation navigation, MasterDetailApplication application)
        {
            Title = "Menu";
            var layout = new StackLayout { Padding = new Thickness(10) };
            foreach (var section in navigation.NavigationSections)
            {
                var label = new OBLabel { Type = OBLabel.LabelType.SubHeadline, Text = section.Title };
                SectionLabels.Add(label);
                layout.Children.Add(label);
                foreach (var page in section.Pages)
                {
                    var line = new SelectionLine(page.Key, page.Value);
                    line.Clicked += async (s, e) => await application.NavigateTo(line.PageKey);
                    SelectionLines.Add(line);
                    layout.Children.Add(line);
                }
            }
            Content = new ScrollView { Content = layout };
        }

        public List<SelectionLine> SelectionLines { get; } = new List<SelectionLine>();

        public List<OBLabel> SectionLabels { get; } = new List<OBLabel>();

        /// <summary>
        /// Enables or disables every line.
        /// </summary>
        public void MasterPageSelectionLinesEnable(bool enable)
        {
            foreach (var line in SelectionLines) line.IsEnabled = enable;
        }
    }
}
