// Stand-in for Android's widgets (Mono.Android: Android.Widget): text views, buttons, edits, images, layouts, the number picker, compound buttons and the list view; they keep their values, and user input (typing, the editor action, a wheel turn, a check, a row tap) reaches their listeners.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>A view showing text.</summary>
    public class TextView : View
    {
        private string text = "";
        private Java.Lang.ICharSequence textFormatted;

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        /// <summary>The text; a change raises <see cref="TextChanged"/>.</summary>
        public string Text
        {
            get => text;
            set
            {
                var old = text;
                text = value ?? "";
                textFormatted = null;
                if (old != text)
                {
                    TextChanged?.Invoke(this, new TextChangedEventArgs(text));
                }
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => textFormatted ?? new SpannableString(text);
            set
            {
                Text = value?.ToString();
                textFormatted = value;
            }
        }

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public Typeface Typeface { get; set; }

        public GravityFlags Gravity { get; set; }

        public bool AllCaps { get; private set; } = true;

        public bool SingleLine { get; private set; }

        public TextUtils.TruncateAt? Ellipsize { get; set; }

        public ImeAction ImeOptions { get; set; }

        public string ImeActionLabel { get; private set; }

        public int ImeActionId { get; private set; }

        public bool SelectAllOnFocus { get; private set; }

        public float TextSize { get; set; } = 14;

        public string Hint { get; set; }

        public int MaxLines { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(string value, BufferType type) => Text = value;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
            ImeActionLabel = label;
            ImeActionId = (int)actionId;
        }

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>The keyboard's action key was pressed: raises <see cref="EditorAction"/>.</summary>
        public virtual void OnEditorAction(ImeAction actionCode) =>
            EditorAction?.Invoke(this, new EditorActionEventArgs(true, actionCode, null));

        /// <summary>How text is kept.</summary>
        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }

        /// <summary>The editor action of the keyboard.</summary>
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    /// <summary>A button.</summary>
    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }

        public Button(Context context, IAttributeSet attrs) : this(context) { }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
    }

    /// <summary>An editable text view.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Clickable = true; }

        public EditText(Context context, IAttributeSet attrs) : this(context) { }

        public Android.Text.InputTypes InputType { get; set; }

        public void SetSelection(int index) { }

        public void SelectAll() { }
    }

    /// <summary>A view showing an image.</summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        /// <summary>The image resource id last set.</summary>
        public int ImageResource { get; private set; }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }

        public ScaleType ImageScaleType { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;

        public void SetScaleType(ScaleType scaleType) => ImageScaleType = scaleType;

        /// <summary>How an image is scaled.</summary>
        public enum ScaleType
        {
            Matrix = 0,
            FitXy = 1,
            FitStart = 2,
            FitCenter = 3,
            FitEnd = 4,
            Center = 5,
            CenterCrop = 6,
            CenterInside = 7
        }
    }

    /// <summary>A button showing an image.</summary>
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }

        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { Style = defStyleAttr; }

        /// <summary>The style the button was made with.</summary>
        public int Style { get; }
    }

    /// <summary>A group laying its children out in a row or column.</summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        /// <summary>A child's size, margins and weight.</summary>
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    /// <summary>A group stacking its children.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    /// <summary>A row or column.</summary>
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    /// <summary>
    /// A wheel of values from MinValue to MaxValue. Setting Value clamps it and tells no listener;
    /// a user's turn of the wheel (<see cref="Scroll"/>) tells the listener.
    /// </summary>
    public class NumberPicker : LinearLayout
    {
        // Named as the platform's own fields, which apps reach by reflection.
        private Android.Graphics.Drawables.Drawable mSelectionDivider;
        private Paint mSelectorWheelPaint = new Paint();
        private int value;
        private IOnValueChangeListener listener;

        public NumberPicker(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
            AddView(new EditText(context));
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public bool WrapSelectorWheel { get; set; } = true;

        public string[] DisplayedValues { get; private set; }

        public int Value
        {
            get => value;
            set => this.value = Math.Min(Math.Max(value, MinValue), MaxValue);
        }

        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;

        public void SetOnValueChangedListener(IOnValueChangeListener onValueChangedListener) => listener = onValueChangedListener;

        /// <summary>The user turns the wheel to the value: it is set and the listener told of a change.</summary>
        public void Scroll(int newValue)
        {
            int old = value;
            Value = newValue;
            if (old != value)
            {
                listener?.OnValueChange(this, old, value);
            }
        }

        /// <summary>Told of a value the user chose.</summary>
        public interface IOnValueChangeListener
        {
            void OnValueChange(NumberPicker picker, int oldVal, int newVal);
        }
    }

    /// <summary>
    /// A button with a checked state; a click toggles it, and a change of state is told to the
    /// listener.
    /// </summary>
    public class CompoundButton : Button
    {
        private bool isChecked;
        private IOnCheckedChangeListener listener;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    listener?.OnCheckedChanged(this, value);
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => this.listener = listener;

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        /// <summary>Told of a change of the checked state.</summary>
        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        /// <summary>The new checked state.</summary>
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    /// <summary>A two-state switch.</summary>
    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    /// <summary>Hands a list its rows.</summary>
    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>A base for adapters.</summary>
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        /// <summary>Raised by <see cref="NotifyDataSetChanged"/>.</summary>
        public event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A scrolling list of rows of equal height (<see cref="RowHeight"/>) from an adapter; a tap
    /// released on the row it began on clicks that row.
    /// </summary>
    public class ListView : ViewGroup
    {
        public const int InvalidPosition = -1;

        private int downPosition = InvalidPosition;

        public ListView(Context context) : base(context) { }

        public ListView(Context context, IAttributeSet attrs) : base(context) { }

        public IListAdapter Adapter { get; set; }

        public int RowHeight { get; set; } = 48;

        public int Count => Adapter?.Count ?? 0;

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>The row at the point, or <see cref="InvalidPosition"/>.</summary>
        public int PointToPosition(int x, int y)
        {
            if (x < 0 || y < 0 || (Width > 0 && x >= Width))
            {
                return InvalidPosition;
            }
            int position = y / RowHeight;
            return position < Count ? position : InvalidPosition;
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            int position = PointToPosition((int)e.GetX(), (int)e.GetY());
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    downPosition = position;
                    Pressed = true;
                    break;
                case MotionEventActions.Up:
                    if (Pressed && position != InvalidPosition && position == downPosition)
                    {
                        PerformItemClick(null, position, Adapter?.GetItemId(position) ?? position);
                    }
                    Pressed = false;
                    downPosition = InvalidPosition;
                    break;
                case MotionEventActions.Cancel:
                    Pressed = false;
                    downPosition = InvalidPosition;
                    break;
            }
            return true;
        }
    }

    /// <summary>Adapter view events.</summary>
    public static class AdapterView
    {
        /// <summary>A row was clicked.</summary>
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(ViewGroup parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public ViewGroup Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    /// <summary>A short message shown at the bottom of the screen, written to the log.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Log.Info("Toast", text);
    }

    /// <summary>How long a toast shows.</summary>
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }
}

namespace Android.Text
{
    /// <summary>A text view's new text.</summary>
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }

        public string Text { get; }
    }

    /// <summary>Keyboard kinds of an edit.</summary>
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        TextVariationPassword = 128,
        NumberVariationPassword = 16,
        TextFlagNoSuggestions = 524288
    }
}

namespace Android.Views
{
    /// <summary>A key press.</summary>
    public class KeyEvent : Java.Lang.Object
    {
    }
}
