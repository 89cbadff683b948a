/*
 * A dialog view that reports its outcome through the IOBDialog event. The constructor loads the
 * XAML and, if asked, relabels the confirm button with a translated text. Clicking that button
 * raises DialogResultAvailable with DialogResult.Yes.
 */
using System;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommonServiceLocator;
using PELBEDOR.Core.Portable.Services;


namespace PELBEDOR.Views.Eula
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaDialog : ContentView, IOBDialog
    {
        public EulaDialog(bool showCloseButton)
        {
            InitializeComponent();
            // When showCloseButton is false, the button keeps the text set in XAML.
            if (showCloseButton)
            {
                EulaConfirmButton.Text = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITranslator>().Translate("str_ok");
            }
        }
        public void OnDialogResultAvailable(DialogResult result)
        {
            // If nothing has subscribed, the null-conditional call drops the result.
            DialogResultAvailable?.Invoke(result);
        }

        public event DialogResultEventHandler DialogResultAvailable;

        private void EulaConfirmButton_OnClicked(object sender, EventArgs e)
        {
            OnDialogResultAvailable(DialogResult.Yes);
        }
    }
}
