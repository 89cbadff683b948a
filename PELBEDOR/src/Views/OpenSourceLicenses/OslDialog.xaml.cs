/*
 * A Xamarin.Forms view shown as a dialog; its confirm button's click handler reports
 * DialogResult.Confirmed to subscribers through OnDialogResultAvailable and the
 * DialogResultAvailable event.
 */
using System;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.OpenSourceLicenses
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OslDialog : ContentView, IOBDialog
    {
        public OslDialog()
        {
            InitializeComponent ();
        }

        public void OnDialogResultAvailable(DialogResult result)
        {
            // The null-conditional invoke makes the call a no-op when no handler has subscribed
            // yet, so the result is silently dropped.
            DialogResultAvailable?.Invoke(result);
        }

        public event DialogResultEventHandler DialogResultAvailable;

        private void OslConfirmButton_OnClicked(object sender, EventArgs e)
        {
            OnDialogResultAvailable(DialogResult.Confirmed);
        }
    }
}
