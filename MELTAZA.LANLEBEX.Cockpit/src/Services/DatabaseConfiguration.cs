/*
 * Prepares local storage at app setup: opens the database and creates the Setting and OBDevice
 * tables. On Android it then moves devices from an older database into the new table and deletes
 * the old one. The tables are created first because the migrated inserts need them.
 */
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Services.Database;
using MELTAZA.LANLEBEX.Storage.Core;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Services
{
    public class DatabaseConfiguration
    {
        private readonly IDatabaseService databaseService;

        public DatabaseConfiguration(IDatabaseService databaseService)
        {
            this.databaseService = databaseService;
        }

        public async Task ConfigureDatabase()
        {
            // Opening creates the database file when it does not exist yet.
            await databaseService.OpenDatabaseAsync(DatabaseConstants.DATABASE_NAME);
            await databaseService.CreateTableAsync<Setting>();
            await databaseService.CreateTableAsync<OBDevice>();
            await MigrateLegacyData();
        }

        private async Task MigrateLegacyData()
        {
            // Other platforms skip migration entirely.
            if (Device.RuntimePlatform != "Android")
            {
                return;
            }

            var databaseMigrationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDatabaseMigrationService>();
            // Each returned component becomes one OBDevice below; its DeviceAddress fills both
            // DeviceId and Address, and Id, Model and Password are not carried over.
            var components = databaseMigrationService.Migrate();

            // Migrate from SQLite with "Component" Table
            await databaseService.InsertAllAsync(
                components.Select(legacyComponent => new OBDevice()
                {
                    DeviceId = legacyComponent.DeviceAddress,
                    CustomName = legacyComponent.Name,
                    Name = legacyComponent.DeviceName,
                    Address = legacyComponent.DeviceAddress
                }));
            // Deletion runs only after the insert completes, so if the insert throws, the legacy
            // database is left in place.
            databaseMigrationService.DeleteLegacyDatabase();
        }
    }
}
