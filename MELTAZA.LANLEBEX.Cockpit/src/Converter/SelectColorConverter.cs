/*
 * Maps true to the corporate blue and false, null or any non-bool value to grey, through the
 * control library's colour lookup. Converting back throws.
 */
using System;
using System.Globalization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    /// <summary>
    /// Frame colour of a tile: blue when selected, grey otherwise.
    /// </summary>
    public class SelectColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return OBCorporateStandards.GetColorByObColor(value is bool selected && selected ? OBColor.Blue : OBColor.Grey);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
