using System.Collections;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Adapter
{
    /// <summary>
    /// Dialogs for view models, by text key.
    /// </summary>
    public interface IDialogServiceAdapter
    {
        /// <summary>
        /// Shows a dialog registered under the key, created with the given arguments.
        /// </summary>
        Task<DialogResult> ShowCustomDialog(string dialogKey, params object[] arguments);

        /// <summary>
        /// Asks a yes/no question; true for yes.
        /// </summary>
        Task<bool> ShowConfirmation(string messageKey, string titleKey);

        Task ShowMessage(string messageKey, string titleKey);

        /// <summary>
        /// Lets the user pick one of the items, each shown by its displayPath member; null when
        /// the choice is aborted.
        /// </summary>
        Task<object> ShowSelection(IEnumerable items, string headlineKey, object selectedItem, string displayPath);
    }
}
