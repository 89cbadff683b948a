/*
 * Keeps the EULA acceptance as one row of the Setting table under a fixed key. The flag is written
 * as bool.ToString text ("True" or "False") and read back with bool.TryParse, so a value written
 * as true reads as true. The setter reads the row first, so that it knows whether to insert or
 * update.
 */
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Storage.Core;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    public class SettingsService : ISettingsService
    {
        private const string EULA_ACCEPTED = "eula_accepted";

        private readonly IDatabaseService databaseService;

        public SettingsService(IDatabaseService databaseService)
        {
            this.databaseService = databaseService;
        }

        /// <summary>
        /// A missing or unreadable value counts as not accepted.
        /// </summary>
        public async Task<bool> GetEulaAcceptedAsync()
        {
            var setting = await databaseService.GetAsync<Setting>(s => s.Key == EULA_ACCEPTED);
            return setting != null && bool.TryParse(setting.Value, out var accepted) && accepted;
        }

        public async Task SetEulaAcceptedAsync(bool accepted)
        {
            var setting = await databaseService.GetAsync<Setting>(s => s.Key == EULA_ACCEPTED);
            // A row is inserted only when none exists yet; a second insert with the same Key would
            // fail on the unique index, so an existing row is updated in place.
            if (setting == null)
            {
                await databaseService.InsertAsync(new Setting { Key = EULA_ACCEPTED, Value = accepted.ToString() });
                return;
            }

            setting.Value = accepted.ToString();
            await databaseService.UpdateAsync(setting);
        }
    }
}
