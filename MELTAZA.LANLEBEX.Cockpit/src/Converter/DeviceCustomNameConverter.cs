/*
 * Chooses the label for a bound OBDevice. With no device bound, a translated "not connected" text
 * is shown.
 */
using System;
using System.Globalization;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    /// <summary>
    /// Name shown for a device: its custom name, else its Bluetooth name.
    /// </summary>
    public class DeviceCustomNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var device = value as OBDevice;
            if (device == null)
            {
                return AppTranslate.Translate("nav_device_not_connected");
            }

            // An empty custom name counts as unset, just like null.
            return string.IsNullOrEmpty(device.CustomName) ? device.Name : device.CustomName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
