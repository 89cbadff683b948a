/*
 * Lets view models show dialogs by text key: each key, and the captions of the buttons, is
 * translated through the app's text database before the call is handed to the registered dialog
 * service. Custom and selection dialogs need the richer IOBDialogService interface, so the
 * injected service must implement it as well, or the cast throws.
 */
using System.Collections;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Adapter
{
    /// <summary>
    /// Translates the keys and hands on to the registered dialog service.
    /// </summary>
    public class DialogServiceAdapter : IDialogServiceAdapter
    {
        private readonly IDialogService dialogService;
        private readonly ITranslationService translationService;

        public DialogServiceAdapter(IDialogService dialogService, ITranslationService translationService)
        {
            this.dialogService = dialogService;
            this.translationService = translationService;
        }

        /// <summary>
        /// The dialog key and the arguments are passed on untranslated.
        /// </summary>
        public Task<DialogResult> ShowCustomDialog(string dialogKey, params object[] arguments)
        {
            return ((IOBDialogService)dialogService).ShowCustomDialog(dialogKey, arguments);
        }

        public Task<bool> ShowConfirmation(string messageKey, string titleKey)
        {
            // The buttons carry the translated bt_yes and bt_no texts, and the service's result is
            // returned as is, true when the yes button is chosen.
            return dialogService.ShowMessage(translationService.TranslateFromAppDb(messageKey), translationService.TranslateFromAppDb(titleKey),
                translationService.TranslateFromAppDb("bt_yes"), translationService.TranslateFromAppDb("bt_no"), null);
        }

        public Task ShowMessage(string messageKey, string titleKey)
        {
            return dialogService.ShowMessage(translationService.TranslateFromAppDb(messageKey), translationService.TranslateFromAppDb(titleKey));
        }

        public async Task<object> ShowSelection(IEnumerable items, string headlineKey, object selectedItem, string displayPath)
        {
            var result = await ((IOBDialogService)dialogService).ShowSelectionDialog(items, translationService.TranslateFromAppDb(headlineKey),
                translationService.TranslateFromAppDb("bt_ok"), translationService.TranslateFromAppDb("bt_cancel"), selectedItem, displayPath);
            // Any result type other than OK yields null, so callers need only test for null.
            return result.SelectionResultType == SelectionResultType.OK ? result.SelectedItem : null;
        }
    }
}
