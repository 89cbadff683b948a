/*
 * Reports whether a property-change event names the property given as binding parameter, so a
 * binding can react to that one property.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    public class PropertyChangedEventArgsToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var eventArgs = value as PropertyChangedEventArgs;

            // The parameter must be a string or null because the cast throws otherwise, and any
            // value that is not an event gives false.
            return eventArgs != null && eventArgs.PropertyName == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
