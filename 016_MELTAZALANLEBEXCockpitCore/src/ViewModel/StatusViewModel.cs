using System.Collections.ObjectModel;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// The states of the current mode; they are read from the device with the status job.
    /// </summary>
    public class StatusViewModel : CockpitViewModelBase
    {
        public ObservableCollection<object> StatesOfTheCurrentlySelectedMode { get; } = new ObservableCollection<object>();
    }
}
