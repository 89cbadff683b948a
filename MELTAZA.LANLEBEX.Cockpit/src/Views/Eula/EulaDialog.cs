/*
 * Shows a dialog view whose confirm button reports an OK result to any subscriber of
 * DialogResultAvailable; the constructor only relabels that button with translated text when asked
 * to.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Eula
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EulaDialog : ContentView, IOBDialog
	{
		public EulaDialog (bool showCloseButton)
		{
			InitializeComponent ();

			// Without the flag, the button keeps whatever text InitializeComponent gave it.
			if (showCloseButton)
			{
				ConfirmButton.Text = ServiceLocator.Current.GetInstance<ITranslationService>().TranslateFromAppDb("bt_ok");
			}
		}

        public void OnDialogResultAvailable(DialogResult result)
        {
            // With no subscriber, raising the result does nothing.
            DialogResultAvailable?.Invoke(result);
        }

        public event DialogResultEventHandler DialogResultAvailable;


        private void OBButton_OnClicked(object sender, EventArgs e)
        {
            // Every click reports OK; no other result is raised here.
            OnDialogResultAvailable(DialogResult.OK);

        }
	}
}
