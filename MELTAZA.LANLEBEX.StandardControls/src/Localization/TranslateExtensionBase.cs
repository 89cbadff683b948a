using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.StandardControls.Localization
{
    /// <summary>
    /// Translates a text id from a resource set of an app assembly, in the language of the
    /// <see cref="Localizer"/> (or the UI culture before it knows one). In XAML it is the markup
    /// extension of its subclass, with the id in <see cref="Text"/>.
    /// </summary>
    public abstract class TranslateExtensionBase : IMarkupExtension
    {
        private static readonly ConcurrentDictionary<string, ResourceManager> resourceManagers = new ConcurrentDictionary<string, ResourceManager>();

        /// <summary>
        /// The full name of the resource set, e.g. "App.Localization.Resx.App".
        /// </summary>
        public abstract string ResourceId { get; }

        /// <summary>
        /// The assembly that holds the resource set.
        /// </summary>
        public abstract Assembly Assembly { get; }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => Translate(Text, this);

        /// <summary>
        /// The text of <paramref name="id"/> in the resource set of <paramref name="instance"/>;
        /// the id itself when the set has no such text, empty for no id.
        /// </summary>
        public static string Translate(string id, TranslateExtensionBase instance)
        {
            if (id == null) return string.Empty;
            var culture = Localizer.CurrentCulture ?? CultureInfo.CurrentUICulture;
            var resources = resourceManagers.GetOrAdd(instance.ResourceId, name => new ResourceManager(name, instance.Assembly));
            return resources.GetString(id, culture) ?? id;
        }
    }
}
