/*
 * Every way of showing a dialog ends in the static Show. Show builds the view on the main thread,
 * records it with a TaskCompletionSource in the shared openDialogs list and puts it on screen,
 * then returns the task. That task completes in Close, which runs either when the view reports an
 * answer or when CloseDialog aborts the newest dialog. Close removes the entry under the lock
 * before doing anything else, so a second close of the same dialog does nothing. The GalaSoft
 * IDialogService members wrap modal message dialogs and run their callbacks only after the dialog
 * has closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Extensions;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Services
{
    /// <summary>
    /// Shows dialogs over the page the user sees: on a <see cref="BasicPage"/> as a layer over its
    /// content, on any other page as a modal page. A dialog closes when it gives its answer, or by
    /// <see cref="CloseDialog"/>, which answers <see cref="DialogResult.Aborted"/>. Custom dialogs
    /// are <see cref="IOBDialog"/> views registered by key.
    /// </summary>
    public class OBDialogService : IOBDialogService, IDialogService
    {
        /// <summary>
        /// The dialogs open in the app, oldest first, whichever service opened them.
        /// </summary>
        private static readonly List<OpenDialog> openDialogs = new List<OpenDialog>();

        /// <summary>
        /// Belongs to this instance, unlike openDialogs, so a key registered on one service cannot
        /// be shown by another.
        /// </summary>
        private readonly Dictionary<string, Type> dialogs = new Dictionary<string, Type>();

        /// <summary>
        /// Registers the <see cref="IOBDialog"/> view type that <see cref="ShowCustomDialog"/> shows for <paramref name="key"/>.
        /// </summary>
        public void RegisterDialog(string key, Type dialogType)
        {
            // Registering the same key again replaces the earlier type instead of throwing.
            dialogs[key] = dialogType;
        }

        public Task<DialogResult> ShowDialog(string headlineText, string messageText = null, string imagePath = null,
            string okButtonText = null, string cancelButtonText = null, bool swapButtonColors = false,
            bool showCloseButton = false, bool isModal = false,
            DialogMessageType dialogMessageType = DialogMessageType.Notification) =>
            Show(() => new MessageDialog(headlineText, messageText, imagePath, okButtonText, cancelButtonText, swapButtonColors,
                showCloseButton, isModal, dialogMessageType));

        /// <summary>
        /// No message, no image and no close button; the dialog is always modal.
        /// </summary>
        public Task<DialogResult> ShowDialog(string title, string positiveButtonText, string negativeButtonText,
            bool swapButtonColors, DialogMessageType messageType) =>
            ShowDialog(title, null, null, positiveButtonText, negativeButtonText, swapButtonColors, false, true, messageType);

        public async Task ShowError(string message, string title, string buttonText, Action afterHideCallback = null)
        {
            // Because of the await, the callback runs only after the dialog closes, whatever
            // answer it gave.
            await ShowDialog(title, message, null, buttonText, null, false, false, true, DialogMessageType.Warning);
            afterHideCallback?.Invoke();
        }

        /// <summary>
        /// Only the exception's message is shown; inner exceptions are not.
        /// </summary>
        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback) =>
            ShowError(error.Message, title, buttonText, afterHideCallback);

        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback = null)
        {
            await ShowDialog(title, message, null, buttonText, null, false, false, true);
            afterHideCallback?.Invoke();
        }

        public Task ShowMessage(string message, string title) => ShowMessage(message, title, "OK");

        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText,
            Action<bool> afterHideCallback)
        {
            // Any answer other than Ok counts as not confirmed, including Aborted from
            // CloseDialog.
            var confirmed = await ShowDialog(title, message, null, buttonConfirmText, buttonCancelText, false, false, true,
                DialogMessageType.Question) == DialogResult.Ok;
            afterHideCallback?.Invoke(confirmed);
            return confirmed;
        }

        public Task ShowMessageBox(string message, string title) => ShowMessage(message, title);

        /// <summary>
        /// An unknown key, a type that is not a View, or arguments that match no constructor all
        /// throw inside Show's try block, so the returned task faults instead of this call
        /// throwing.
        /// </summary>
        public Task<DialogResult> ShowCustomDialog(string key, params object[] args) =>
            Show(() => (View)Activator.CreateInstance(dialogs[key], args));

        public async Task<SelectionResult> ShowSelectionDialog(IEnumerable items, string headlineText, string confirmButtonText,
            string abortButtonText, object selectedItem = null, string displayPath = null)
        {
            SelectionDialog dialog = null;
            // The lambda runs on the main thread and stores the dialog it builds; if building
            // fails, the await throws, so dialog is never read while null.
            var result = await Show(() => dialog = new SelectionDialog(items, headlineText, confirmButtonText, abortButtonText, selectedItem, displayPath));
            return result == DialogResult.Ok
                ? new SelectionResult { SelectionResultType = SelectionResultType.OK, SelectedItem = dialog.SelectedItem }
                : new SelectionResult { SelectionResultType = SelectionResultType.Cancel };
        }

        public void CloseDialog()
        {
            OpenDialog last;
            lock (openDialogs) last = openDialogs.LastOrDefault();
            // Only the newest dialog is aborted; each call closes at most one. If that dialog
            // closes on its own before this runs, Close finds no entry and does nothing.
            if (last != null) OnMainThread(() => Close(last, DialogResult.Aborted));
        }

        /// <summary>
        /// Builds the dialog on the main thread, shows it and completes with its answer.
        /// </summary>
        private static Task<DialogResult> Show(Func<View> createDialog)
        {
            // With RunContinuationsAsynchronously, the caller's code after the await does not run
            // inline inside Close, which may still be inside the dialog view's result event.
            var completion = new TaskCompletionSource<DialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Off the main thread the work is only queued, and the task is returned before the
            // dialog exists.
            OnMainThread(() =>
            {
                try
                {
                    var open = new OpenDialog { View = createDialog(), Completion = completion };
                    ((IOBDialog)open.View).DialogResultAvailable += result => Close(open, result);
                    lock (openDialogs) openDialogs.Add(open);
                    if (Application.Current.ShownPage() is BasicPage page)
                    {
                        open.Page = page;
                        page.ShowDialog(open.View);
                    }
                    else
                    {
                        // A transparent background keeps the page beneath visible around the
                        // dialog.
                        open.ModalPage = new ContentPage { BackgroundColor = Color.Transparent, Content = open.View };
                        Application.Current.MainPage.Navigation.PushModalAsync(open.ModalPage, false);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while building or showing the dialog faults the returned task
                    // rather than escaping on the main thread.
                    completion.TrySetException(e);
                }
            });
            return completion.Task;
        }

        private static void Close(OpenDialog open, DialogResult result)
        {
            lock (openDialogs)
            {
                // If Remove returns false, the dialog has already closed, so a later answer or
                // abort is ignored.
                if (!openDialogs.Remove(open)) return;
            }
            // The modal page is popped only when it is on top, so a modal page pushed above it is
            // never popped by mistake.
            if (open.Page != null) open.Page.CloseDialog(open.View);
            else if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() == open.ModalPage)
                Application.Current.MainPage.Navigation.PopModalAsync(false);
            open.Completion.TrySetResult(result);
        }

        private static void OnMainThread(Action action)
        {
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(action);
            else action();
        }

        /// <summary>
        /// A dialog shown as a layer sets Page; one shown as a modal sets ModalPage.
        /// </summary>
        private class OpenDialog
        {
            public View View;
            public BasicPage Page;
            public Page ModalPage;
            public TaskCompletionSource<DialogResult> Completion;
        }
    }
}
