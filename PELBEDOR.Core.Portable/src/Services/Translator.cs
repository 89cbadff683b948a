/*
 * Points the shared translation base at this assembly's embedded resource file and adds a lookup
 * in a chosen culture.
 */
using System.Reflection;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using System.Globalization;
using System.Resources;

namespace PELBEDOR.Core.Portable.Services {
    public class Translator : TranslateExtensionBase, ITranslator {
        public override string ResourceId => "PELBEDOR.Core.Portable.Localization.Resx.PELBEDOR";
        public override Assembly Assembly => typeof(Translator).GetTypeInfo().Assembly;

        public string Translate(string translationId) {
            return Translate(translationId, this);
        }

        public string TranslateToLng(string translationId, CultureInfo lng) {
            // Creates a new ResourceManager on each call; a key absent from that culture and its
            // fallbacks yields an empty string, not null.
            return new ResourceManager(ResourceId, Assembly).GetString(translationId, lng) ?? "";
        }
    }
}
