namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Polls the connected device so that a lost connection is noticed.
    /// </summary>
    public interface ICockpitDevicePollingService
    {
        void Start();

        void Stop();
    }
}
