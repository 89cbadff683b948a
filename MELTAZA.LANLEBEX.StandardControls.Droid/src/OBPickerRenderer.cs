/*
 * Shows the element's items in a NumberPicker placed between an up and a down arrow button, inside
 * a vertical layout that becomes the native control. The picker's value is the element's
 * SelectedIndex. Scrolling, the arrows and item changes write it back, and the element's
 * ItemSelected event moves the picker. The arrow at either end of the list is disabled.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class OBPickerRenderer : ViewRenderer<OBPicker, Android.Views.View>, NumberPicker.IOnValueChangeListener
	{
        /// <summary>
        /// Width and height of each arrow button in dp, turned into pixels through DpToPixels.
        /// </summary>
        private const int ARROW_SIZE_IN_DP = 40;
        
		private ImageButton downButton;
		private LinearLayout layout;
		private NumberPicker picker;
		private ImageButton upButton;

		public OBPickerRenderer(Context context) : base(context) {}

		public void OnValueChange(NumberPicker sender, int oldVal, int newVal)
		{
			// Reached for changes the user makes on the wheel. Value assignments in code are not
			// reported here, so the other paths update the buttons and the element themselves.
			if (sender != picker) return;
			UpdateButtonState(newVal);
			UpdateSelectedValue(newVal);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<OBPicker> e)
		{
			base.OnElementChanged(e);

			if (Control == null)
			{
				// Built only once. It reads the element's TextColor and LineColor, so it relies on
				// this first call carrying a new element.
				SetupNumberPicker();
				SetNativeControl(layout);
			}

			// The handlers follow the element: off the old one, onto the new one.
			if (e.OldElement != null)
			{
				e.OldElement.ItemSelected -= HandleItemSelected;
				e.OldElement.ItemsChanged -= HandleElementItemsChanged;
			}

			if (e.NewElement != null)
			{
				e.NewElement.ItemSelected += HandleItemSelected;
				e.NewElement.ItemsChanged += HandleElementItemsChanged;
				SetupItems();
			}
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				// A new ItemsSource rebuilds the displayed values and the range.
				case "ItemsSource":
					SetupItems();
					break;
			}
		}

		private void HandleDownButtonClick(object sender, EventArgs e)
		{
			// The down button moves toward higher indexes and the up button toward lower ones;
			// this check stops at the last item.
			if (picker.Value < picker.MaxValue)
			{
				picker.Value++;
			}
			UpdateButtonState(picker.Value);
			UpdateSelectedValue(picker.Value);
		}

		private void HandleElementItemsChanged(object sender, EventArgs e)
		{
			SetupItems();
		}

		private void HandleItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// IndexOf gives -1 when the selected item is not in Items or is not a string.
			picker.Value = Element.Items.IndexOf(e.SelectedItem as string);
		}

		private void HandleUpButtonClick(object sender, EventArgs e)
		{
			if (picker.Value > picker.MinValue)
			{
				picker.Value--;
			}
			UpdateButtonState(picker.Value);
			UpdateSelectedValue(picker.Value);
		}

		/// <summary>
		/// Converts dp to pixels: 40 dp at density 2.0 gives 80 px.
		/// </summary>
		private int DpToPixels(int dp)
		{
			return (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Resources.DisplayMetrics);
		}

		private bool SetNumberPickerTextColorAndSize(NumberPicker numberPicker, Color textColor, Color dividerColor,
			ComplexUnitType complexUnitType, float textSize, TypefaceStyle style)
		{
			// Styles through the first child that is exactly an EditText, which is the picker's
			// text field. It sets that field's size, style and color, then uses Java reflection to
			// reach the private divider drawable and wheel paint. A failed reflection is logged
			// and the loop goes on; false means no child was styled.
			var count = numberPicker.ChildCount;
			for (int i = 0; i < count; i++)
			{
				var child = numberPicker.GetChildAt(i);

				if (child.GetType() != typeof(EditText)) continue;
				try
				{
					var selectionDividerField = numberPicker.Class.GetDeclaredField("mSelectionDivider");
					selectionDividerField.Accessible = true;
					selectionDividerField.Set(numberPicker, new ColorDrawable(dividerColor));

					var selectorWheelPaintField = numberPicker.Class.GetDeclaredField("mSelectorWheelPaint");
					selectorWheelPaintField.Accessible = true;

					var editText = (EditText) child;
					editText.SetTextSize(complexUnitType, textSize);
					editText.SetTypeface(editText.Typeface, style);
					editText.SetTextColor(textColor);

					Paint wheelPaint = (Paint) selectorWheelPaintField.Get(numberPicker);
					// The paint needs pixels, so for example 24 dp at density 2.0 gives 48 px.
					wheelPaint.TextSize = TypedValue.ApplyDimension(complexUnitType, textSize, numberPicker.Resources.DisplayMetrics);
					wheelPaint.Color = textColor;
					wheelPaint.SetTypeface(editText.Typeface);

					numberPicker.Invalidate();
					return true;
				}
				catch (Java.Lang.NoSuchFieldException e)
				{
					Log.Warn("setNumberPickerTextColor", e);
				}
				catch (Java.Lang.IllegalAccessException e)
				{
					Log.Warn("setNumberPickerTextColor", e);
				}
				catch (Java.Lang.IllegalArgumentException e)
				{
					Log.Warn("setNumberPickerTextColor", e);
				}
			}
			return false;
		}

		private void SetupItems()
		{
			var items = Element.Items;
			// The range is cut to 0..0 before the new values are set, because NumberPicker needs
			// the displayed array to cover the current range. An old max of 5 with 3 new items
			// would otherwise fail. Afterwards 3 items give MaxValue 2, and no items give 0.
			picker.MinValue = 0;
			picker.MaxValue = 0;
			picker.SetDisplayedValues(items.ToArray());
			picker.MaxValue = Math.Max(items.Count - 1, 0);
			if (picker.Value != Element.SelectedIndex)
				picker.Value = Element.SelectedIndex;
			UpdateButtonState(picker.Value);
			UpdateSelectedValue(picker.Value);
		}

		private void SetupNumberPicker()
		{
			layout = new LinearLayout(Context);
			layout.Orientation = Android.Widget.Orientation.Vertical;
			layout.SetGravity(Android.Views.GravityFlags.Center);
			var lparms = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
			lparms.SetMargins(0, 0, 0, DpToPixels(10));
			layout.LayoutParameters = lparms;

			upButton = new ImageButton(Context, null, Resource.Style.SpinnerButtonStyle);
			upButton.SetImageResource(Resource.Drawable.button_background_spinner_up);
			upButton.LayoutParameters = new LinearLayout.LayoutParams(DpToPixels(ARROW_SIZE_IN_DP), DpToPixels(ARROW_SIZE_IN_DP)){ BottomMargin = DpToPixels(10) };
			upButton.Click += HandleUpButtonClick;
			layout.AddView(upButton);

			picker = new NumberPicker(Context);
			// No wrap from the last item to the first, which matches the arrows stopping at the
			// ends.
			picker.WrapSelectorWheel = false;
			// Keeps the picker's inner text field from taking focus.
			picker.DescendantFocusability = (Android.Views.DescendantFocusability.BlockDescendants);


			var textColor = Element.TextColor.ToAndroid();
			var dividerColor = Element.LineColor.ToAndroid();

            SetNumberPickerTextColorAndSize(picker, textColor, dividerColor, ComplexUnitType.Dip, 24f, TypefaceStyle.Bold);

			layout.AddView(picker);

			downButton = new ImageButton(Context, null, Resource.Style.SpinnerButtonStyle);
			// Same image as the up button, turned 180 degrees to point down.
			downButton.SetImageResource(Resource.Drawable.button_background_spinner_up);
			downButton.Rotation = 180;
			downButton.LayoutParameters = new LinearLayout.LayoutParams(DpToPixels(ARROW_SIZE_IN_DP), DpToPixels(ARROW_SIZE_IN_DP)){ TopMargin = DpToPixels(10) };
			downButton.Click += HandleDownButtonClick;
			layout.AddView(downButton);

			// Registered last, after both buttons exist, since OnValueChange updates them.
			picker.SetOnValueChangedListener(this);
		}

		private void UpdateButtonState(int newVal)
		{
			// With 3 items, value 0 disables up and value 2 disables down; a single item disables
			// both.
			downButton.Enabled = (newVal != picker.MaxValue);
			upButton.Enabled = (newVal != picker.MinValue);
		}

		private void UpdateSelectedValue(int pickerValue)
		{
			Element.SelectedIndex = pickerValue;
		}
	}
}
