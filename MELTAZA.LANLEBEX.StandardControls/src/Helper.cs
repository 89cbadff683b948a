using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// Loads images embedded in the apps' and the controls' assemblies.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The embedded image of the assembly of <paramref name="type"/> whose resource name ends
        /// with <paramref name="name"/> (e.g. "Resources.ic_increase.png"); null if there is none.
        /// </summary>
        public static ImageSource GetImageSourceFromAssembly(string name, Type type)
        {
            var assembly = type.GetTypeInfo().Assembly;
            var resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == name || n.EndsWith("." + name, StringComparison.Ordinal));
            return resource == null ? null : ImageSource.FromResource(resource, assembly);
        }
    }
}
