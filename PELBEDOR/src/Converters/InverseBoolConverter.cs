using System;
using System.Globalization;
using Xamarin.Forms;

namespace PELBEDOR.Converters
{
    /// <summary>
    /// Turns a bool into its opposite, both ways, e.g. to show an error while a value is not valid.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
