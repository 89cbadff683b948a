using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using static Xamarin.Forms.Xaml.XamlCompilationOptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Dialogs
{
    /// <summary> The connecting Dialog class. </summary>
    [XamlCompilation(Compile)]
    public partial class ConnectingDialog: ContentView, IOBDialog
    {
        /// <summary>
        /// Connecting Dialog.
        /// </summary>
        public ConnectingDialog()
        {
            // Loads the XAML, whose binding context is the login view model from the app's
            // locator.
            InitializeComponent();
        }
        
        /// <summary> Raise Dialog Result Available. </summary>
        /// <param name="result"> Dialog result. </param>
        public void OnDialogResultAvailable(DialogResult result)
        {
            // The null-conditional call makes raising safe when no listener is attached; the
            // result is then dropped.
            DialogResultAvailable?.Invoke(result);
        }

        /// <summary> Event dialog result fired when dialog result available. </summary>
        public event DialogResultEventHandler DialogResultAvailable;

        /// <summary> Callback event for the cancel button. </summary>
        /// <param name="sender"> Sender object. </param>
        /// <param name="e"> Event args. </param>
        private void CancelButton_OnClicked(object sender, System.EventArgs e)
        {
            // Only the cancel button raises a result, so the dialog never reports anything but
            // Cancel on its own.
            OnDialogResultAvailable(DialogResult.Cancel);
        }
    }
}
