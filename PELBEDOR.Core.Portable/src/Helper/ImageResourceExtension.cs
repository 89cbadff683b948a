using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Core.Portable.Helper
{
    /// <summary>
    /// Helper to expose resolved path of image to enable them to be shared among platforms
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        /// <summary>
        /// Name of an embedded resource. It is passed to ImageSource.FromResource unchanged.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Called by the XAML loader. A null Source yields null, so no resource lookup is
        /// attempted.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            // No assembly is passed here, so Xamarin.Forms decides which assembly holds the
            // resource.
            return ImageSource.FromResource(Source, default(Assembly));
        }
    }
}
