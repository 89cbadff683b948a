/*
 * Turns a resource-name string into an image source from the App's assembly. Null, empty or
 * non-string values give no image.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    /// <summary>
    /// Loads an image embedded in this assembly by its resource name.
    /// </summary>
    public class ImageSourceFromResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resourceName = value as string;
            return string.IsNullOrEmpty(resourceName) ? null : ImageSource.FromResource(resourceName, typeof(App).Assembly);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
