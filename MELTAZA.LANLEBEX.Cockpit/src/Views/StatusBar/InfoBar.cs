using System;
using System.Globalization;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.StandardControls.CompositeControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.StatusBar
{
    /// <summary>
    /// The info bar below a page: the battery level as an image, and the status bar of the
    /// controls with the level, charging, the device's name and the connection state.
    /// </summary>
    public class InfoBar : ContentView
    {
        public InfoBar()
        {
            this.BindViewModel<StatusBarViewModel>();

            var batteryImage = new Image { HeightRequest = 24, WidthRequest = 24, VerticalOptions = LayoutOptions.Center };
            batteryImage.SetBinding(Image.SourceProperty, new Binding(nameof(StatusBarViewModel.BatteryPercentage), converter: new BatteryLevelToImageConverter()));
            batteryImage.SetBinding(IsVisibleProperty, nameof(StatusBarViewModel.IsOnline));

            var statusBar = new OBStatusBar { HorizontalOptions = LayoutOptions.FillAndExpand };
            statusBar.SetBinding(OBStatusBar.BatteryPercentageProperty, nameof(StatusBarViewModel.BatteryPercentage));
            statusBar.SetBinding(OBStatusBar.BatteryIsChargingProperty, nameof(StatusBarViewModel.IsCharging));
            statusBar.SetBinding(OBStatusBar.TextProperty, nameof(StatusBarViewModel.StatusText));
            statusBar.SetBinding(OBStatusBar.ConnectionStateProperty, new Binding(nameof(StatusBarViewModel.ConnectionState), converter: new ConnectionStateConverter()));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { batteryImage, statusBar }
            };
        }

        /// <summary>
        /// The Bluetooth service's connection state as the status bar's state of the same name.
        /// </summary>
        private class ConnectionStateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Enum.Parse(typeof(StatusBarState), value.ToString());
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
