/*
 * Turns an integer battery level from a binding into one of six status-bar battery icons. The
 * icons are loaded from embedded resources once, when the converter is constructed, and Convert
 * then picks one by threshold. Conversion is one-way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.StatusBar
{
    public class BatteryLevelToImageConverter : IValueConverter
    {
        /// <summary>
        /// Keys are bucket thresholds (100, 80, 60, 40, 20, 0); Convert only looks up these six
        /// keys.
        /// </summary>
        private readonly Dictionary<int, ImageSource> batterySources = new Dictionary<int, ImageSource>();

        public BatteryLevelToImageConverter()
        {
            batterySources.Add(100, Helper.GetImageSourceFromAssembly("Resources.ic_status_battery_100.png", typeof(App)));
            batterySources.Add(80, Helper.GetImageSourceFromAssembly("Resources.ic_status_battery_80.png", typeof(App)));
            batterySources.Add(60, Helper.GetImageSourceFromAssembly("Resources.ic_status_battery_60.png", typeof(App)));
            batterySources.Add(40, Helper.GetImageSourceFromAssembly("Resources.ic_status_battery_40.png", typeof(App)));
            batterySources.Add(20, Helper.GetImageSourceFromAssembly("Resources.ic_status_battery_20.png", typeof(App)));
            batterySources.Add(0, Helper.GetImageSourceFromAssembly("Resources.ic_status_battery_0.png", typeof(App)));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int: a null value throws NullReferenceException and any
            // other type throws InvalidCastException.
            int levelValue = (int) value;
            ImageSource imageSource;
            // The full icon starts at 95, so 95–99 also show as full. For example, 87 gets the 80
            // icon, and 19 or any negative value gets the 0 icon.
            if (levelValue >= 95)
            {
                imageSource = batterySources[100];
            }
            else if (levelValue >= 80)
            {
                imageSource = batterySources[80];
            }
            else if (levelValue >= 60)
            {
                imageSource = batterySources[60];
            }
            else if (levelValue >= 40)
            {
                imageSource = batterySources[40];
            }
            else if (levelValue >= 20)
            {
                imageSource = batterySources[20];
            }
            else
            {
                imageSource = batterySources[0];
            }
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings that write back to the source will throw here.
            throw new NotImplementedException();
        }
    }
}
