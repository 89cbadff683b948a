using MELTAZA.LANLEBEX.Core.Services.Dialogs;

namespace MELTAZA.LANLEBEX.StandardControls.Dialogs
{
    /// <summary>
    /// A dialog view the dialog service shows by key; it raises <see cref="DialogResultAvailable"/>
    /// with its answer.
    /// </summary>
    public interface IOBDialog
    {
        void OnDialogResultAvailable(DialogResult result);

        event DialogResultEventHandler DialogResultAvailable;
    }
}
