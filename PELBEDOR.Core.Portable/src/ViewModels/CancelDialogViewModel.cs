using GalaSoft.MvvmLight;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;

namespace PELBEDOR.Core.Portable.ViewModels
{
    /// <summary>
    /// View model of the dialog that cannot be cancelled (the lockout after three wrong Bluetooth
    /// PINs); the dialog completes when DialogResult is set, or is closed by the dialog service.
    /// </summary>
    public class CancelDialogViewModel : ViewModelBase
    {
        private DialogResult? dialogResult;

        public DialogResult? DialogResult
        {
            get => dialogResult;
            set => Set(ref dialogResult, value);
        }
    }
}
