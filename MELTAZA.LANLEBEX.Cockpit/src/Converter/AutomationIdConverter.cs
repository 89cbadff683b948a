/*
 * Builds an automation id from a device's extended service information and the location given as
 * binding parameter, or returns a fixed marker if either one is not a string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
	internal class AutomationIdConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		    var extendedServiceInformation = value as string;
		    var location = parameter as string;

		    if (extendedServiceInformation != null && location != null)
		    {
                var blueToothName = BluetoothNameParser.ParseBluetoothName(extendedServiceInformation);

                // A null parse result interpolates as empty, so serial "1234" with location
                // "Header" gives "1234_Header", while an unparsable string gives "_Header".
                return $"{blueToothName?.SerialNumber}_{location}";
		    }

		    return "AutomationIdNotSet";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
