/*
 * Builds two spans: the translated hint followed by a space, then the serial number in bold.
 */
using System;
using System.Globalization;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    /// <summary>
    /// Text of the serial number step: the hint followed by the device's serial number in bold.
    /// </summary>
    public class DeviceBindingWizardSerialNumberBodyTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            // The serial number comes from parsing the Bluetooth name. If the parse gives null or
            // no serial number, the whole name is used. A null or non-string value leaves the bold
            // span empty.
            var serialNumber = name == null ? null : BluetoothNameParser.ParseBluetoothName(name)?.SerialNumber ?? name;
            var text = new FormattedString();
            text.Spans.Add(new Span { Text = AppTranslate.Translate("lbl_wizard_show_serialno") + " " });
            text.Spans.Add(new Span { Text = serialNumber ?? string.Empty, FontAttributes = FontAttributes.Bold });
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
