/*
 * Tests the standard controls one at a time. These cover the translate extension against a
 * resource in this assembly, option selection, picker index bounds, battery display in the status
 * bar, and reordering in the editable list. They belong to the "Forms" collection, so Forms is
 * started once and they share Application.Current.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.CompositeControls;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using Xamarin.Forms;
using Xunit;

namespace Tests.StandardControls
{
    [Collection("Forms")]
    public class ControlTests
    {
        /// <summary>
        /// Points the translate extension at a resource id in the test assembly, so the lookup runs
        /// against the test's own texts.
        /// </summary>
        private class TestTranslate : TranslateExtensionBase
        {
            public override string ResourceId => "Tests.StandardControls.TestTexts";

            public override System.Reflection.Assembly Assembly => typeof(ControlTests).Assembly;
        }

        [Fact]
        public void TranslateGivesTheResourceText()
        {
            var localizer = new Localizer();
            localizer.LanguageListSet(new[] { "en", "de" });
            // The caption "english" is looked up to its ISO code, which becomes the current
            // language.
            localizer.Language = localizer.Language_GetISOCodeByCaption("english");

            Assert.Equal("en", localizer.Language);
            // The key "str_ok" is looked up in the test resource for the current language.
            Assert.Equal("OK", new TestTranslate { Text = "str_ok" }.ProvideValue(null));
            Assert.Equal("de", localizer.Language_GetISOCodeByCaption("deutsch"));
        }

        [Fact]
        public void CheckOptionReportsTheChosenItemAndChecksTheSelectedIndex()
        {
            var option = new OBCheckOption { ItemsSource = new[] { "kg", "lb" } };
            OBCheckOptionItem chosen = null;
            option.OptionSelected += item => chosen = item;

            var items = option.Children.OfType<OBCheckOptionItem>().ToList();
            var second = items[1];
            // Fires the item's single tap recognizer as a user tap would.
            second.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(second);
            Assert.Same(second, chosen);
            Assert.Equal(1, option.OptionItemSelected);
            // A tap only reports the item and records its index. The item is checked only when
            // SelectedIndex is set from that index.
            Assert.False(second.IsChecked);

            option.SelectedIndex = option.OptionItemSelected;
            Assert.Equal(new[] { false, true }, items.Select(i => i.IsChecked));
        }

        [Fact]
        public void PickerKeepsItsIndexWithinItsItems()
        {
            var picker = new OBPicker { ItemsSource = new[] { "a", "b", "c" } };
            SelectedItemChangedEventArgs selected = null;
            picker.ItemSelected += (s, e) => selected = e;

            picker.SelectedIndex = 2;
            Assert.Equal("c", selected.SelectedItem);

            // Removing the selected last item moves the index to the new last item and raises
            // ItemSelected again.
            picker.Items.RemoveAt(2);
            Assert.Equal(1, picker.SelectedIndex);
            Assert.Equal("b", selected.SelectedItem);
        }

        [Fact]
        public void StatusBarShowsBatteryOnlyWhileConnected()
        {
            var bar = new OBStatusBar { BatteryPercentage = 80, BatteryIsCharging = true };
            // The battery label is taken as the first Label in the bar's element tree. It stays
            // hidden until the state is Connected.
            var battery = FormsFixture.Tree(bar).OfType<Label>().First();
            Assert.False(battery.IsVisible);

            bar.ConnectionState = StatusBarState.Connected;
            Assert.True(battery.IsVisible);
            // The percentage is followed by " % " and the U+26A1 sign, since BatteryIsCharging is
            // true.
            Assert.Equal("80 % \u26A1", battery.Text);
        }

        [Fact]
        public void EditableListMovesAnItemOfItsSource()
        {
            var source = new ObservableCollection<string> { "a", "b", "c" };
            // Moving index 0 to index 2 turns a, b, c into b, c, a in the source collection
            // itself.
            new OBEditableListView { ItemsSource = source }.ReorderSource(0, 2);

            Assert.Equal(new[] { "b", "c", "a" }, source);
        }
    }
}
