/*
 * Strips everything up to the last underscore from a device string so only the trailing part is
 * shown. Null or empty input becomes empty, and input without an underscore passes through
 * unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    internal class ManagedComponentSerialNumberConverter : IValueConverter
    {
        // value is 'xxx_yyyyyyyy' where x is PIN Code and y is serial number
		// we want to display only the serial number 
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var deviceData = value as string;
            if (deviceData == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(deviceData))
            {
                return string.Empty;
            }

            if (deviceData.Contains("_"))
            {
                // The last underscore wins, so "123_AB_456" yields "456".
                var index = deviceData.LastIndexOf("_", StringComparison.Ordinal);

                // A trailing underscore leaves nothing after it, so "123_" is returned unchanged
                // rather than as an empty string.
                if (index >= 0 && index < deviceData.Length - 1)
                {
                    return deviceData.Remove(0, index + 1);
                }
                
            }

            return deviceData;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
