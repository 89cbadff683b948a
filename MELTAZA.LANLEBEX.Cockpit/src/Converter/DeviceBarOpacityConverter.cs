using System;
using System.Globalization;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    /// <summary>
    /// The device chooser is shown only when there is more than one device to choose from.
    /// </summary>
    public class DeviceBarOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var devices = value as System.Collections.ICollection;
            return devices != null && devices.Count > 1 ? 1.0 : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
