using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// Tells which option the user chose.
    /// </summary>
    public delegate void OBCheckOptionItemSelectedHandler(OBCheckOptionItem item);

    /// <summary>
    /// A column of options of which one is checked: the one at <see cref="SelectedIndex"/>.
    /// Choosing an option sets <see cref="OptionItemSelected"/> and raises <see cref="OptionSelected"/>;
    /// the owner decides whether <see cref="SelectedIndex"/> follows.
    /// </summary>
    public class OBCheckOption : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(OBCheckOption), null, propertyChanged: (b, o, n) => ((OBCheckOption)b).CreateItems());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int),
            typeof(OBCheckOption), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((OBCheckOption)b).UpdateChecks());

        public event OBCheckOptionItemSelectedHandler OptionSelected;

        /// <summary>
        /// The texts of the options.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// The index of the checked option; -1 checks none.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// The index of the option the user chose last; -1 before any.
        /// </summary>
        public int OptionItemSelected { get; set; } = -1;

        private IEnumerable<OBCheckOptionItem> Items => Children.OfType<OBCheckOptionItem>();

        internal void Select(OBCheckOptionItem item)
        {
            OptionItemSelected = item.Index;
            OptionSelected?.Invoke(item);
        }

        private void CreateItems()
        {
            Children.Clear();
            var index = 0;
            foreach (var text in ItemsSource ?? new object[0])
            {
                Children.Add(new OBCheckOptionItem(this, index++, text?.ToString()));
            }
            UpdateChecks();
        }

        private void UpdateChecks()
        {
            foreach (var item in Items) item.IsChecked = item.Index == SelectedIndex;
        }
    }

    /// <summary>
    /// One option of an <see cref="OBCheckOption"/>: a check box and its text; a tap chooses it.
    /// </summary>
    public class OBCheckOptionItem : StackLayout
    {
        private readonly CheckBox checkBox = new CheckBox { InputTransparent = true };

        internal OBCheckOptionItem(OBCheckOption owner, int index, string text)
        {
            Index = index;
            Orientation = StackOrientation.Horizontal;
            Children.Add(checkBox);
            Children.Add(new OBLabel { Text = text, VerticalOptions = LayoutOptions.Center });
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => owner.Select(this);
            GestureRecognizers.Add(tap);
        }

        public int Index { get; }

        public bool IsChecked
        {
            get => checkBox.IsChecked;
            internal set => checkBox.IsChecked = value;
        }
    }
}
