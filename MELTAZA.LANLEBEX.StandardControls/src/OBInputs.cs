using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// An entry with a chosen keyboard action.
    /// </summary>
    public class OBEntry : Entry
    {
        /// <summary>
        /// The action key of the keyboard; Done unless set.
        /// </summary>
        public enum ActionType
        {
            Done,
            Next,
            Clear,
            Completed,
            Custom
        }

        public ActionType KeyboardActionType { get; set; }

        /// <summary>
        /// Raises <see cref="Entry.Completed"/>, as the keyboard's action key does.
        /// </summary>
        public void InvokeCompleted()
        {
            ((IEntryController)this).SendCompleted();
        }
    }

    /// <summary>
    /// An entry whose placeholder floats above the text.
    /// </summary>
    public class OBFloatingEntry : Entry
    {
    }

    /// <summary>
    /// The corporate switch.
    /// </summary>
    public class OBSwitch : Switch
    {
    }

    /// <summary>
    /// A switch drawn as an image; the renderer flips <see cref="IsSelected"/> on touch.
    /// </summary>
    public class OBSwitchImage : Image
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected),
            typeof(bool), typeof(OBSwitchImage), false, BindingMode.TwoWay);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }

    /// <summary>
    /// A progress bar that is <see cref="ProgressType.Determinate"/> (shows <see cref="ProgressBar.Progress"/>)
    /// or runs while <see cref="IsRunning"/>.
    /// </summary>
    public class OBProgressBar : ProgressBar
    {
        public enum ProgressType
        {
            Determinate,
            Indeterminate,
            Circular
        }

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(ProgressType),
            typeof(OBProgressBar), ProgressType.Determinate);

        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool),
            typeof(OBProgressBar), false);

        public ProgressType Type
        {
            get => (ProgressType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }
    }

    /// <summary>
    /// The corporate scroll view.
    /// </summary>
    public class OBScrollView : ScrollView
    {
    }

    /// <summary>
    /// A list view whose scrolling can be turned off.
    /// </summary>
    public class OBListView : ListView
    {
        public static readonly BindableProperty IsScrollableProperty = BindableProperty.Create(nameof(IsScrollable), typeof(bool),
            typeof(OBListView), true);

        public bool IsScrollable
        {
            get => (bool)GetValue(IsScrollableProperty);
            set => SetValue(IsScrollableProperty, value);
        }
    }

    /// <summary>
    /// A list view whose rows the user can drag to a new place while <see cref="Editing"/>.
    /// </summary>
    public class OBEditableListView : ListView
    {
        public static readonly BindableProperty EditingProperty = BindableProperty.Create(nameof(Editing), typeof(bool),
            typeof(OBEditableListView), false);

        public bool Editing
        {
            get => (bool)GetValue(EditingProperty);
            set => SetValue(EditingProperty, value);
        }

        /// <summary>
        /// Moves the item at <paramref name="index"/> of the source to <paramref name="newIndex"/>.
        /// </summary>
        public void ReorderSource(int index, int newIndex)
        {
            var source = ItemsSource as IList;
            if (source == null || index == newIndex) return;
            var item = source[index];
            source.RemoveAt(index);
            source.Insert(newIndex, item);
        }
    }

    /// <summary>
    /// A cell the renderer shows as its stock view cell.
    /// </summary>
    public class OBTextCell : ViewCell
    {
    }

    /// <summary>
    /// A wheel of strings; <see cref="SelectedIndex"/> is the item shown, -1 when there is none.
    /// </summary>
    public class OBPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IList<string>), typeof(OBPicker), null,
            propertyChanged: (b, o, n) => ((OBPicker)b).SetItems((IList<string>)n));

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int),
            typeof(OBPicker), -1, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Max(-1, Math.Min((int)v, ((OBPicker)b).Items.Count - 1)),
            propertyChanged: (b, o, n) => ((OBPicker)b).OnSelectedIndexChanged());

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color),
            typeof(OBPicker), OBCorporateStandards.OboGreyBrown);

        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color),
            typeof(OBPicker), OBCorporateStandards.OboGreyBrown20);

        public OBPicker()
        {
            var items = new ObservableCollection<string>();
            items.CollectionChanged += (s, e) =>
            {
                if (SelectedIndex >= Items.Count) SelectedIndex = Items.Count - 1;
                ItemsChanged?.Invoke(this, EventArgs.Empty);
            };
            Items = items;
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler ItemsChanged;

        public IList<string> Items { get; }

        public IList<string> ItemsSource
        {
            get => (IList<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        private string SelectedItem => SelectedIndex < 0 ? null : Items[SelectedIndex];

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        private void SetItems(IList<string> source)
        {
            Items.Clear();
            foreach (var item in source ?? Enumerable.Empty<string>()) Items.Add(item);
        }

        private void OnSelectedIndexChanged()
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(SelectedItem, SelectedIndex));
        }
    }
}
