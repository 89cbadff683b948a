/*
 * Delegate signature for page-change handlers that receive a wizard entry.
 */
namespace PELBEDOR.Core.Portable.ViewModels.ControlTemplate
{
    public delegate void PageChangedHandle(WizardEntryModel model);
}
