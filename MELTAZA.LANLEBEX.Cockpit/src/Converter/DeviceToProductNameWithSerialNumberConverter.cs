/*
 * Formats a device as product name, the translated serial-number abbreviation and the serial
 * number. A null device gives an empty string.
 */
using System;
using System.Globalization;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    /// <summary>
    /// Product name and serial number of a found device, read from its Bluetooth name (product name, bracketed type code, serial number).
    /// </summary>
    public class DeviceToProductNameWithSerialNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var device = value as OBDevice;
            if (device == null)
            {
                return string.Empty;
            }

            var name = BluetoothNameParser.ParseBluetoothName(device.Name);
            // A name the parser rejects is shown unchanged.
            if (name == null)
            {
                return device.Name;
            }

            // A name the parser accepts must contain '['. The product name is everything before
            // the first one, including any space just before it.
            var productName = device.Name.Substring(0, device.Name.IndexOf('['));
            return $"{productName} {AppTranslate.Translate("lbl_serial_number_abbrev")} {name.SerialNumber}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
