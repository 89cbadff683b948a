/*
 * Declares a wizard view model: an observable list of wizard entries that notifies bound views of
 * changes, selection by page key or index, a scroll position, an after-selection callback and a
 * page-change request event.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using System;
using System.Collections.ObjectModel;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public interface IWizardViewModel
    {
        event PageChangedHandle PageChangeRequested;
        Action AfterSelectionChanged { get; set; }
        ObservableCollection<WizardEntryModel> WizardEntries { get; set; }
        IDirectPageNavigationPermissionService PermissionService { get; }
        double ScrollPosition { get; set; }
        void SetActiveStates();
        void ChangeSelection(string pageKey);
        void ChangeSelection(int index);
    }
}
