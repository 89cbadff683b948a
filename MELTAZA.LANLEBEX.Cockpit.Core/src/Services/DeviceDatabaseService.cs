/*
 * Reads and writes OBDevice rows through the shared database service, which does the storage work;
 * this class fixes the entity type and the query for the selected device.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Storage.Core;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Keeps the OBDevice table of the app's database.
    /// </summary>
    public class DeviceDatabaseService : IDeviceDatabaseService
    {
        private readonly IDatabaseService databaseService;

        public DeviceDatabaseService(IDatabaseService databaseService)
        {
            this.databaseService = databaseService;
        }

        public Task<List<OBDevice>> GetDevicesAsync()
        {
            return databaseService.GetAllAsync<OBDevice>();
        }

        public async Task<OBDevice> GetSelectedDeviceAsync()
        {
            // Loads every row marked IsSelected and takes the first, or null when none is marked;
            // if several are marked, only one of them is returned.
            return (await databaseService.GetAllAsync<OBDevice>(device => device.IsSelected)).FirstOrDefault();
        }

        public Task SaveDeviceAsync(OBDevice device)
        {
            return databaseService.InsertOrReplaceAsync(device);
        }

        public Task DeleteDeviceAsync(OBDevice device)
        {
            return databaseService.DeleteAsync(device);
        }
    }
}
