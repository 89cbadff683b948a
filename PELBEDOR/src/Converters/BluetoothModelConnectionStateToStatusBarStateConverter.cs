/*
 * Maps a Bluetooth connection-state value to one of three status bar states for display;
 * converting back throws, so it serves only bindings from source to view.
 */
using System;
using System.Globalization;
using PELBEDOR.Core.Portable.Services;
using MELTAZA.LANLEBEX.StandardControls.CompositeControls;
using Xamarin.Forms;

namespace PELBEDOR.Converters
{
    /// <summary>
    /// Turns the Bluetooth service's connection state into the state the status bar shows; a device
    /// still authenticating counts as connecting.
    /// </summary>
    public class BluetoothModelConnectionStateToStatusBarStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The boxed value is matched against the enum constants, so for example Authenticating
            // gives Connecting.
            switch (value)
            {
                case PelbedorBluetoothService.ConnectionState.Connected:
                    return StatusBarState.Connected;
                case PelbedorBluetoothService.ConnectionState.Connecting:
                case PelbedorBluetoothService.ConnectionState.Authenticating:
                    return StatusBarState.Connecting;
                // Any other state, and a null or non-enum value, falls here and shows as
                // disconnected.
                default:
                    return StatusBarState.Disconnected;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
