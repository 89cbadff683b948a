using System;
using System.Collections;
using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Core.Services.Dialogs
{
    /// <summary>
    /// Shows dialogs and hands back their answers.
    /// </summary>
    public interface IOBDialogService
    {
        /// <summary>
        /// Shows a message with up to two buttons; the ok button answers <see cref="DialogResult.Ok"/>,
        /// the cancel button <see cref="DialogResult.Cancel"/>.
        /// </summary>
        Task<DialogResult> ShowDialog(string headlineText, string messageText = null, string imagePath = null,
            string okButtonText = null, string cancelButtonText = null, bool swapButtonColors = false,
            bool showCloseButton = false, bool isModal = false,
            DialogMessageType dialogMessageType = DialogMessageType.Notification);

        /// <summary>
        /// The same dialog, named by its positive and negative buttons.
        /// </summary>
        Task<DialogResult> ShowDialog(string title, string positiveButtonText, string negativeButtonText,
            bool swapButtonColors, DialogMessageType messageType);

        Task ShowError(string message, string title, string buttonText, Action afterHideCallback = null);

        Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback = null);

        /// <summary>
        /// Shows the dialog registered under <paramref name="key"/>, built with <paramref name="args"/>,
        /// and completes with its answer.
        /// </summary>
        Task<DialogResult> ShowCustomDialog(string key, params object[] args);

        /// <summary>
        /// Lets the user pick one of <paramref name="items"/>, each shown by its <paramref name="displayPath"/> member.
        /// </summary>
        Task<SelectionResult> ShowSelectionDialog(IEnumerable items, string headlineText, string confirmButtonText,
            string abortButtonText, object selectedItem = null, string displayPath = null);

        /// <summary>
        /// Closes the dialog shown last.
        /// </summary>
        void CloseDialog();
    }
}
