/*
 * A content view dialog that reports DialogResult.OK to subscribers of DialogResultAvailable when
 * its button is clicked, with the constructor optionally setting that button's caption from a
 * translation lookup.
 */
using System;
using CommonServiceLocator;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.ImprintInfo
{
    /// <summary>
    /// Liste der benutzten Libraries und deren Lizenztexte
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowLicencesDialog : ContentView, IOBDialog
    {
        public event DialogResultEventHandler DialogResultAvailable;

        public ShowLicencesDialog(bool showCloseButton)
        {
            InitializeComponent();

            // When false, ConfirmButton keeps the text set by InitializeComponent; nothing here
            // hides it.
            if (showCloseButton)
            {
                ConfirmButton.Text = ServiceLocator.Current.GetInstance<ITranslationService>()
                    .TranslateFromAppDb("bt_ok");
            }
        }


        public void OnDialogResultAvailable(DialogResult result)
        {
            // With no subscriber attached, the result is silently dropped.
            DialogResultAvailable?.Invoke(result);
        }

        /// <summary>
        /// Every click reports OK; no other result is raised here.
        /// </summary>
        private void OBButton_OnClicked(object sender, EventArgs e)
        {
            OnDialogResultAvailable(DialogResult.OK);
        }
    }
}
