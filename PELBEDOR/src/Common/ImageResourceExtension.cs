/*
 * Lets XAML name an embedded resource through its Source path and turns it into an ImageSource,
 * while a null Source yields null instead of an image.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Common
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            return ImageSource.FromResource(Source);
        }
    }
}
