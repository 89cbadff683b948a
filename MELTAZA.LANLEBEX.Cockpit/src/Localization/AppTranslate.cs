/*
 * Binds the shared translation base to the Cockpit resources of this assembly and adds a static
 * lookup for use from code.
 */
using MELTAZA.LANLEBEX.StandardControls.Localization;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Localization
{
    public class AppTranslate : TranslateExtensionBase, IMarkupExtension
    {
        public override string ResourceId
        {
            get { return "MELTAZA.LANLEBEX.Cockpit.Localization.Resx.Cockpit"; }
        }


        public override Assembly Assembly
        {
            get { return typeof(AppTranslate).GetTypeInfo().Assembly; }
        }

        public static string Translate(string textItemId)
        {
            // Passes a new instance, which carries the resource id and assembly above.
            return Translate(textItemId, new AppTranslate());
        }
    }
}
