using System.Collections.Generic;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// The devices bound to the app, as the app's database keeps them.
    /// </summary>
    public interface IDeviceDatabaseService
    {
        Task<List<OBDevice>> GetDevicesAsync();

        /// <summary>
        /// The device marked as selected, or null.
        /// </summary>
        Task<OBDevice> GetSelectedDeviceAsync();

        /// <summary>
        /// Inserts the device or replaces the stored one with the same id.
        /// </summary>
        Task SaveDeviceAsync(OBDevice device);

        Task DeleteDeviceAsync(OBDevice device);
    }
}
