namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel.DeviceBindingWizard
{
    /// <summary>
    /// Row of the device list that shows the scan is still running.
    /// </summary>
    public class DbwListViewProgressIndicator
    {
    }
}
