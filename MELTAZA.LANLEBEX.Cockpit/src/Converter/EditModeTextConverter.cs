/*
 * Turns an edit-mode flag into the localized caption for the edit toggle, taking the text from the
 * app database through the translation service.
 */
using System;
using System.Globalization;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Localization.Resx;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Converter
{
    internal class EditModeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The service is fetched from the default container on every conversion, so it must be
            // registered before any binding uses this converter.
            var service = SimpleIoc.Default.GetInstance<ITranslationService>();

            // Null or non-bool values count as not editing and show the edit caption.
            if (value is bool && (bool)value)
            {
                return service.TranslateFromAppDb("lbl_manage_done");
            }

            return service.TranslateFromAppDb("lbl_manage_edit");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
