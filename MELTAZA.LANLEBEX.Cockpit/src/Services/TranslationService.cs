/*
 * Looks up text ids in the Cockpit resources; a null or empty id returns an empty string without
 * any lookup.
 */
using CommonServiceLocator;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Services
{
    public class TranslationService : ITranslationService
    {
        public string TranslateFromAppDb(string textItemId)
        {
            if (string.IsNullOrEmpty(textItemId))
                return string.Empty;

            return AppTranslate.Translate(textItemId);
        }
    }
}
