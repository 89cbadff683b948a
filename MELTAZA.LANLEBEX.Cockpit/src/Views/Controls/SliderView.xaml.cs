/*
 * A Xamarin.Forms control with a title, a reset button, decrease and increase image buttons, and a
 * ruler drawn with SkiaSharp. Bindable properties carry the range, the low and high offsets, the
 * step, the two marker offsets and the end labels. Each paint builds a fresh MSlider from the
 * current property values and hands it, with AdjustedMarkerOffset, to a new SliderViewCanvas. Taps
 * reach the bound ICommands only when Busy is false and CanExecute is true, and CanExecuteChanged
 * keeps the enabled state and opacity of the three buttons current. The constructor starts a
 * polling loop that finds the canvas pixel scale and then redraws.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.StandardControls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Extensions = SkiaSharp.Views.Forms.Extensions;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Controls
{
	public class SliderView : ContentView
	{
		/// <summary>
		/// Loaded once for the type and shared by every instance. UpdateBoundaries keeps these same
		/// images for enabled and disabled states and changes only the opacity.
		/// </summary>
		private static readonly ImageSource sourceButtonDecreaseEnabled = Helper.GetImageSourceFromAssembly("Resources.ic_decrease.png", typeof(App));
		private static readonly ImageSource sourceButtonIncreaseEnabled = Helper.GetImageSourceFromAssembly("Resources.ic_increase.png", typeof(App));

		private static readonly Color colorGreyBrown60 = OBCorporateStandards.GetColorByObColor(OBColor.GreyBrown60);
		private static readonly Color colorBlue = OBCorporateStandards.GetColorByObColor(OBColor.Blue);
		private static readonly Color colorGrey = OBCorporateStandards.GetColorByObColor(OBColor.Grey);

		/// <summary>
		/// The new title is written straight into the label, so a null value clears its text.
		/// </summary>
		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create(
				nameof(Title),
				typeof (string),
				typeof (SliderView),
				propertyChanged: (bindable, oldValue, newValue) => 
					(((SliderView) bindable).sliderTitelLabel).Text = (string) newValue);

		public static readonly BindableProperty OutOfRangeProperty =
			BindableProperty.Create(
				nameof(OutOfRange), 
				typeof(bool), 
				typeof(SliderView), false);

		public static readonly BindableProperty RangeMinValueProperty =
			BindableProperty.Create(
				nameof(RangeMinValue), 
				typeof(int), 
				typeof(SliderView), 0);

		public static readonly BindableProperty RangeMaxValueProperty =
			BindableProperty.Create(
				nameof(RangeMaxValue), 
				typeof(int), 
				typeof(SliderView), 0);

		/// <summary>
		/// The callback redraws only when the offset really changes. It does not recompute the
		/// button states.
		/// </summary>
		public static readonly BindableProperty ActualMarkerOffsetProperty =
			BindableProperty.Create(
				nameof(ActualMarkerOffset), 
				typeof(int), 
				typeof(SliderView), 0,
				propertyChanged: (bindable, oldValue, newValue) => 
				{
					if ((int)oldValue == (int)newValue)
						return;

					((SliderView) bindable).Redraw();
				});

		public static readonly BindableProperty MinLabelProperty =
			BindableProperty.Create(
				nameof(MinLabel), 
				typeof(string), 
				typeof(SliderView));

		public static readonly BindableProperty MaxLabelProperty =
			BindableProperty.Create(
				nameof(MaxLabel),
				typeof(string),
				typeof(SliderView));

		public static readonly BindableProperty IsVisibleToUserProperty =
			BindableProperty.Create(
				nameof(IsVisibleToUser),
				typeof(bool),
				typeof(SliderView), false);

		/// <summary>
		/// Button states are refreshed first. The ruler is redrawn only when SliderHighOffset and
		/// SliderLowOffset differ, so with both at their default of 0 nothing is invalidated.
		/// </summary>
		public static readonly BindableProperty AdjustedMarkerOffsetProperty =
			BindableProperty.Create(
				nameof(AdjustedMarkerOffset), 
				typeof(int), 
				typeof(SliderView), 0,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					var sliderView = (SliderView) bindable;
					sliderView.UpdateBoundaries();

					if (sliderView.SliderHighOffset - sliderView.SliderLowOffset != 0)
						sliderView.Redraw();
				});

		/// <summary>
		/// Low, high and step have no change callback. A change to them alone does not redraw. It
		/// is picked up on the next paint that something else triggers.
		/// </summary>
		public static readonly BindableProperty SliderLowOffsetProperty =
			BindableProperty.Create(
				nameof(SliderLowOffset), 
				typeof(int), 
				typeof(SliderView), 0);

		public static readonly BindableProperty SliderHighOffsetProperty =
			BindableProperty.Create(
				nameof(SliderHighOffset), 
				typeof(int), 
				typeof(SliderView), 0);

		public static readonly BindableProperty SliderStepValueProperty =
			BindableProperty.Create(
				nameof(SliderStepValue), 
				typeof(int), 
				typeof(SliderView), 0);

		/// <summary>
		/// While true, all three tap handlers return before they check or run any command.
		/// </summary>
		public static readonly BindableProperty BusyProperty =
			BindableProperty.Create(
				nameof(Busy), 
				typeof(bool), 
				typeof(SliderView), 
				false);

		private readonly Image decreaseButton;
		private readonly Image increaseButton;
		private readonly OBButton standardButton;
		private readonly OBLabel sliderTitelLabel;
		private readonly SKCanvasView sliderRuler;
		/// <summary>
		/// Null until the first paint, then replaced on every paint. DetermineScaleFactor may
		/// therefore skip DrawInit if no paint has happened yet.
		/// </summary>
		private SliderViewCanvas sliderViewCanvas;

		/// <summary>
		/// Setting Code gives the child views automation ids built from it. The safe cast skips the
		/// update if the target is not a SliderView.
		/// </summary>
		public static readonly BindableProperty CodeProperty =
			BindableProperty.Create(nameof(Code), typeof (string),
				typeof (SliderView), propertyChanged: (bindable, value, newValue) =>
					{
						var sliderView = bindable as SliderView;
						sliderView?.SetAutomationIds((string) newValue);
					});

		/// <summary>
		/// Only empty ids are filled. An id set earlier, whether directly or by an earlier Code, is
		/// kept. For example, Code "temp" gives the caption "temp_sliderCaption", and a later Code
		/// "x" leaves it unchanged.
		/// </summary>
		public void SetAutomationIds(string value)
		{
			if (string.IsNullOrEmpty(sliderTitelLabel.AutomationId))
				sliderTitelLabel.AutomationId = value + "_sliderCaption";

			if (string.IsNullOrEmpty(standardButton.AutomationId))
				standardButton.AutomationId = value + "_sliderBtnDefault";

			if (string.IsNullOrEmpty(decreaseButton.AutomationId))
				decreaseButton.AutomationId = value + "_sliderBtnDesc";

			if (string.IsNullOrEmpty(increaseButton.AutomationId))
				increaseButton.AutomationId = value + "_sliderBtnAsc";

			if (string.IsNullOrEmpty(sliderRuler.AutomationId))
				sliderRuler.AutomationId = value + "_sliderControl";
		}

		/// <summary>
		/// A replaced command is unsubscribed and the new one subscribed, so only the current
		/// command drives the button state.
		/// </summary>
		public static readonly BindableProperty DecreaseButtonClickedProperty =
			BindableProperty.Create(
				nameof(DecreaseButtonClicked),
				typeof(ICommand),
				typeof(SliderView), 
				propertyChanged: (bindable, value, newValue) =>
					{
						var sliderView = bindable as SliderView;
						var command = newValue as ICommand;
						sliderView?.SetCommandCanExecuteChangedListener(value as ICommand, command);
					});

		public static readonly BindableProperty IncreaseButtonClickedProperty =
			BindableProperty.Create(
				nameof(IncreaseButtonClicked),
				typeof(ICommand),
				typeof(SliderView), 
				propertyChanged: (bindable, value, newValue) =>
					{
						var sliderView = bindable as SliderView;
						var command = newValue as ICommand;
						sliderView?.SetCommandCanExecuteChangedListener(value as ICommand, command);
					});

		public static readonly BindableProperty ResetButtonClickedProperty =
			BindableProperty.Create(
				nameof(ResetButtonClicked),
				typeof (ICommand),
				typeof (SliderView),
				propertyChanged: (bindable, value, newValue) =>
					{
						var sliderView = bindable as SliderView;
						var command = newValue as ICommand;
						sliderView.SetCommandCanExecuteChangedListener(value as ICommand, command);
					});

		/// <summary>
		/// Button state is refreshed once now and again on each CanExecuteChanged of the command; the
		/// replaced command is no longer listened to. A null command leaves the current state as it is.
		/// </summary>
		private void SetCommandCanExecuteChangedListener(ICommand oldCommand, ICommand command)
		{
			if (oldCommand != null)
				oldCommand.CanExecuteChanged -= OnCommandCanExecuteChanged;

			if (command == null)
				return;

			UpdateBoundaries();
			command.CanExecuteChanged += OnCommandCanExecuteChanged;
		}

		/// <summary>
		/// One handler serves all three commands. A CanExecuteChanged from any of them re-evaluates
		/// all three buttons.
		/// </summary>
		private void OnCommandCanExecuteChanged(object sender, EventArgs args)
		{
			UpdateBoundaries();
		}

		public ICommand DecreaseButtonClicked
		{
			get { return (ICommand) GetValue(DecreaseButtonClickedProperty); }
			set { SetValue(DecreaseButtonClickedProperty, value); }
		}

		public ICommand IncreaseButtonClicked
		{
			get { return (ICommand) GetValue(IncreaseButtonClickedProperty); }
			set { SetValue(IncreaseButtonClickedProperty, value); }
		}

		public ICommand ResetButtonClicked
		{
			get { return (ICommand) GetValue(ResetButtonClickedProperty); }
			set { SetValue(ResetButtonClickedProperty, value); }
		}

		public string Code
		{
			get { return (string) GetValue(CodeProperty); }
			set { SetValue(CodeProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public bool OutOfRange
		{
			get { return (bool)GetValue(OutOfRangeProperty); }
			set { SetValue(OutOfRangeProperty, value); }
		}

		public int RangeMinValue
		{
			get { return (int)GetValue(RangeMinValueProperty); }
			set { SetValue(RangeMinValueProperty, value); }
		}

		public string MinLabel
		{
			get { return (string)GetValue(MinLabelProperty); }
			set { SetValue(MinLabelProperty, value); }
		}

		public string MaxLabel
		{
			get { return (string)GetValue(MaxLabelProperty); }
			set { SetValue(MaxLabelProperty, value); }
		}

		public int RangeMaxValue
		{
			get { return (int)GetValue(RangeMaxValueProperty); }
			set { SetValue(RangeMaxValueProperty, value); }
		}

		public int ActualMarkerOffset
		{
			get { return (int)GetValue(ActualMarkerOffsetProperty); }
			set { SetValue(ActualMarkerOffsetProperty, value); }
		}

		public int AdjustedMarkerOffset
		{
			get { return (int)GetValue(AdjustedMarkerOffsetProperty); }
			set { SetValue(AdjustedMarkerOffsetProperty, value); }
		}

		public int SliderLowOffset
		{
			get { return (int)GetValue(SliderLowOffsetProperty); }
			set { SetValue(SliderLowOffsetProperty, value); }
		}

		public int SliderHighOffset
		{
			get { return (int)GetValue(SliderHighOffsetProperty); }
			set { SetValue(SliderHighOffsetProperty, value); }
		}

		public int SliderStepValue
		{
			get { return (int)GetValue(SliderStepValueProperty); }
			set { SetValue(SliderStepValueProperty, value); }
		}

		public bool Busy
		{
			get { return (bool)GetValue(BusyProperty); }
			set { SetValue(BusyProperty, value); }
		}

		public bool IsVisibleToUser
		{
			get { return (bool)GetValue(IsVisibleToUserProperty); }
			set { SetValue(IsVisibleToUserProperty, value); }
		}

		private readonly SKColor rulerLineColor = Extensions.ToSKColor(colorGrey);
		private readonly SKColor colorAdjustedMarker = Extensions.ToSKColor(colorBlue);
		private readonly SKColor colorActualMarker = Extensions.ToSKColor(colorGreyBrown60);

		/// <summary>
		/// -1 means the scale is not yet known. DetermineScaleFactor keeps polling while the value
		/// stays below 1.
		/// </summary>
		private float pointsToPixel = -1.0f;

		public SliderView()
		{ 
			HeightRequest = 200;
			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;

			sliderTitelLabel = new OBLabel
			{
				Type = OBLabel.LabelType.Headline,
				FontSize = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = OBCorporateStandards.GetColorByObColor(OBColor.Grey)
			};
			decreaseButton = new Image
			{
				WidthRequest = 72,
				HeightRequest = 42,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Source = sourceButtonDecreaseEnabled
			};
			increaseButton = new Image
			{
				WidthRequest = 72,
				HeightRequest = 42,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Source = sourceButtonIncreaseEnabled
			};
			// Starts disabled. UpdateBoundaries enables it once a ResetButtonClicked command
			// reports CanExecute.
			standardButton = new OBButton
			{
				IsEnabled = false,
				Text = AppTranslate.Translate("bt_default"),
				HorizontalOptions = LayoutOptions.Start
			};
			sliderRuler = new SKCanvasView
			{
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 50
			};
			// Each invalidation of the canvas leads here. This is the only place the ruler is
			// drawn.
			sliderRuler.PaintSurface += (sender, args) =>
				SliderRulerPaintSurface(args.Surface);

			// Three rows in a 1:1:2 ratio and three columns in a 5:1:1 ratio. The title sits in
			// row 0 across all columns. Row 1 holds reset, decrease and increase in columns 0 to
			// 2. The ruler fills row 2 across all columns.
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				}
			};
			grid.Children.Add(sliderTitelLabel);
			grid.Children.Add(decreaseButton);
			grid.Children.Add(increaseButton);
			grid.Children.Add(standardButton);
			grid.Children.Add(sliderRuler);

			Grid.SetRow(this.sliderTitelLabel, 0);
			Grid.SetColumn(this.sliderTitelLabel, 0);
			Grid.SetColumnSpan(this.sliderTitelLabel, 3);
			Grid.SetRow(decreaseButton, 1);
			Grid.SetColumn(decreaseButton, 1);
			Grid.SetRow(increaseButton, 1);
			Grid.SetColumn(increaseButton, 2);
			Grid.SetRow(standardButton, 1);
			Grid.SetColumn(standardButton, 0);
			Grid.SetRow(sliderRuler, 2);
			Grid.SetColumn(sliderRuler, 0);
			Grid.SetColumnSpan(sliderRuler, 3);

			Content = grid;

			var decreasedTapGestureRecognizer = new TapGestureRecognizer();
			var increasedTapGestureRecognizer = new TapGestureRecognizer();
			decreaseButton.GestureRecognizers.Add(decreasedTapGestureRecognizer);
			increaseButton.GestureRecognizers.Add(increasedTapGestureRecognizer);
			decreasedTapGestureRecognizer.Tapped += OnDecreasedTapped;
			increasedTapGestureRecognizer.Tapped += OnIncreasedTapped;
			standardButton.Clicked += OnStandardButtonClicked;
			// Async void call that is not awaited. The constructor returns at once while the scale
			// polling goes on in the background.
			DetermineScaleFactor();
		}

		/// <summary>
		/// Every 10 ms it sets the ratio of the canvas pixel width to the view width, rounded to
		/// three decimals. For example, a 1080-pixel canvas in a 360-unit view gives 3.0. Once the
		/// ratio reaches 1 it initialises the drawing canvas and redraws.
		/// </summary>
		private async void DetermineScaleFactor()
		{
			var sw = new Stopwatch();
			sw.Start();
			while (pointsToPixel < 1)
			{
				await Task.Delay(10);
				pointsToPixel = (float) Math.Round(sliderRuler.CanvasSize.Width / sliderRuler.Width, 3);

				// After 5 seconds without a usable ratio the loop gives up. It then returns with
				// no DrawInit and no Redraw, and pointsToPixel keeps its last polled value.
				if (sw.ElapsedMilliseconds <= 5000)
					continue;

				sw.Stop();
				return;
			}

			sw.Stop();
			// Runs only if a paint has already created the canvas object. The Redraw after it
			// still causes a paint that uses the new scale.
			sliderViewCanvas?.DrawInit(pointsToPixel);
			Redraw();
		}

		/// <summary>
		/// A null surface or canvas skips the paint. Otherwise the settings are read from the
		/// properties at paint time, so the ruler always shows the current values.
		/// </summary>
		private void SliderRulerPaintSurface(SKSurface sf)
		{
			if (sf?.Canvas == null)
				return;

			var mSliderSettings =
			new MSlider
			{
				Min = RangeMinValue,
				Max = RangeMaxValue,
				Low = SliderLowOffset,
				Hig = SliderHighOffset,
				Stp = SliderStepValue,
				Act = ActualMarkerOffset,
				MinLabel = MinLabel,
				MaxLabel = MaxLabel
			};

			// pointsToPixel may still be -1 or below 1 if this paint comes before the scale is
			// found.
			sliderViewCanvas = new SliderViewCanvas(mSliderSettings, pointsToPixel);
			sliderViewCanvas.Draw(sf.Canvas, AdjustedMarkerOffset);
		}

		/// <summary>
		/// Reads CanExecute(null) of each command. A missing command counts as not executable. The
		/// reset button is enabled or disabled, while the arrow images are only dimmed to 0.3
		/// opacity. Taps on a dimmed arrow still reach its handler, which checks CanExecute again.
		/// </summary>
		private void UpdateBoundaries()
		{
			if (ResetButtonClicked == null || !ResetButtonClicked.CanExecute(null))
			{
				standardButton.IsEnabled = false;
			}
			else
			{
				standardButton.IsEnabled = true;
			}

			if (DecreaseButtonClicked == null || !DecreaseButtonClicked.CanExecute(null))
			{
				decreaseButton.Source = sourceButtonDecreaseEnabled;
				decreaseButton.Opacity = 0.3;
			}
			else
			{
				decreaseButton.Source = sourceButtonDecreaseEnabled;
				decreaseButton.Opacity = 1;
			}

			if (IncreaseButtonClicked == null || !IncreaseButtonClicked.CanExecute(null))
			{
				increaseButton.Source = sourceButtonIncreaseEnabled;
				increaseButton.Opacity = 0.3;
			}
			else
			{
				increaseButton.Source = sourceButtonIncreaseEnabled;
				increaseButton.Opacity = 1;
			}
		}

		/// <summary>
		/// Busy is checked before CanExecute. The command runs with a null parameter, as in the
		/// other two handlers.
		/// </summary>
		private void OnDecreasedTapped(object sender, EventArgs args)
		{
			if (Busy)
				return;

			if (DecreaseButtonClicked?.CanExecute(null) == true)
				DecreaseButtonClicked?.Execute(null);
		}

		private void OnIncreasedTapped(object sender, EventArgs args)
		{
			if (Busy)
				return;

			if (IncreaseButtonClicked?.CanExecute(null) == true)
				IncreaseButtonClicked?.Execute(null);
		}

		private void OnStandardButtonClicked(object sender, EventArgs e)
		{
			if (Busy)
				return;

			if (ResetButtonClicked?.CanExecute(null) == true)
				ResetButtonClicked?.Execute(null);
		}

		/// <summary>
		/// Only invalidates the surface. The drawing happens later in SliderRulerPaintSurface
		/// through the PaintSurface event.
		/// </summary>
		private void Redraw()
		{
			sliderRuler?.InvalidateSurface();
		}
	}
}
