/*
 * A dialog view that reports its outcome through the DialogResultAvailable event; clicking the
 * cancel button raises it with DialogResult.Cancel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELBEDOR.Core.Portable.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Localization;

namespace PELBEDOR.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitAppConfigTransferDialog : ContentView, IOBDialog
    {
        public CockpitAppConfigTransferDialog()
        {
            InitializeComponent();
        }

        #region IOBDialog methods

        public void OnDialogResultAvailable(DialogResult result)
        {
            // If nothing has subscribed, the null-conditional call raises nothing and throws no
            // exception.
            DialogResultAvailable?.Invoke(result);
        }

        public event DialogResultEventHandler DialogResultAvailable;

        #endregion

        private void CancelButton_OnClicked(object sender, EventArgs e)
        {
            // Goes through the public raiser, so subscribers see the same event path as any other
            // result.
            OnDialogResultAvailable(DialogResult.Cancel);
        }
    }
}
