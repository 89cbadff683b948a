/*
 * A content view for a calibration-succeeded dialog. Its single button reports a positive result
 * through the DialogResultAvailable event of the dialog interface.
 */
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace PELBEDOR.Dialogs
{
    public partial class CalibrationSucceededDialog : ContentView, IOBDialog
    {
        public CalibrationSucceededDialog()
        {
            InitializeComponent();
        }

        public void OnDialogResultAvailable(DialogResult result)
        {
            // The event is raised only when a handler is subscribed. With no subscriber, the
            // result is dropped.
            DialogResultAvailable?.Invoke(result);
        }

        public event DialogResultEventHandler DialogResultAvailable;

        private void CalibrationSucceededDialogBtn_OnClicked(object sender, EventArgs e)
        {
            OnDialogResultAvailable(DialogResult.Positive);
        }
    }
}
