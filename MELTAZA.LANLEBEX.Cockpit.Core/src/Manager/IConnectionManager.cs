using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Manager
{
    /// <summary>
    /// Connects to the selected device when the app starts or resumes and lets go of it when the
    /// app sleeps.
    /// </summary>
    public interface IConnectionManager
    {
        Task ConnectSelectedDeviceAsync();
    }
}
