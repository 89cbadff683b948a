/*
 * Makes a stack layout behave like a button for whatever drives it through IOBTouchElement. Touch
 * start saves the current background, swaps in the pressed colour and raises TouchStarted. Touch
 * stop puts the saved colour back, raises TouchStopped and then, only when the touch counts as a
 * click, Clicked. Start has to come before stop, because stop restores whatever colour start
 * saved.
 */
using System;
using MELTAZA.LANLEBEX.StandardControls.Common;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// A stack layout that reacts to touches like a button: it takes
    /// <see cref="BackgroundColorPressed"/> while pressed and raises <see cref="Clicked"/> when
    /// released on it.
    /// </summary>
    public class OBClickableStackLayout : StackLayout, IOBTouchElement
    {
        public static readonly BindableProperty BackgroundColorPressedProperty = BindableProperty.Create(
            nameof(BackgroundColorPressed), typeof(Color), typeof(OBClickableStackLayout), Color.Default);

        /// <summary>
        /// Background in place when the touch began, so stop can return to it even if
        /// BackgroundColor was bound or styled.
        /// </summary>
        private Color releasedColor;

        public event EventHandler TouchStarted;

        public event EventHandler TouchStopped;

        public event EventHandler Clicked;

        public Color BackgroundColorPressed
        {
            get => (Color)GetValue(BackgroundColorPressedProperty);
            set => SetValue(BackgroundColorPressedProperty, value);
        }

        void IOBTouchElement.OnTouchStarted()
        {
            releasedColor = BackgroundColor;
            // Color.Default means no pressed colour was given, so the background stays as it is
            // while pressed.
            if (BackgroundColorPressed != Color.Default) BackgroundColor = BackgroundColorPressed;
            TouchStarted?.Invoke(this, EventArgs.Empty);
        }

        void IOBTouchElement.OnTouchStopped(bool clicked)
        {
            BackgroundColor = releasedColor;
            TouchStopped?.Invoke(this, EventArgs.Empty);
            if (clicked) Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
