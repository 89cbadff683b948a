/*
 * Makes any content tappable like a button. The constructor creates a single tap gesture
 * recognizer, and each tap executes the bound Command with a null parameter. Handlers attached
 * through Clicked go straight onto that recognizer's Tapped event, so a tap raises both.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Controls
{
    public class ButtonWithoutShadow : ContentView
    {
        public static BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ButtonWithoutShadow), null, BindingMode.OneWay);

        private TapGestureRecognizer tapGestureRecognizer;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public ButtonWithoutShadow()
        {
            tapGestureRecognizer = new TapGestureRecognizer();
            // With no Command bound, the null-conditional call makes the tap a no-op here.
            tapGestureRecognizer.Tapped += (sender, args) => Command?.Execute(null);
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public event EventHandler Clicked
        {
            add { tapGestureRecognizer.Tapped += value; }
            remove { tapGestureRecognizer.Tapped -= value; }
        }
    }
}
