/*
 * Keeps the EULA acceptance flag and the app version in memory and mirrors them to key-value
 * Setting rows in the storage database. Synchronisation runs once in the background from the
 * constructor and can be called again later. A one-slot semaphore makes overlapping runs wait for
 * each other. SaveChangesAsync writes any key, updating its row or inserting a new one.
 */
using System.Threading;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Models.Entities;
using MELTAZA.LANLEBEX.Storage.Core;

namespace PELBEDOR.Core.Portable.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly IStorageService storageService;
        private bool eulaAccepted;
        /// <summary>
        /// With one slot, a second SynchronizeWithDb call waits until the first one finishes.
        /// </summary>
        private readonly SemaphoreSlim synchronizing = new SemaphoreSlim(1, 1);

        public SettingsService(IStorageService storageService)
        {
            this.storageService = storageService;
            // Not awaited: the constructor returns before the database has been read, so
            // EulaAccepted and AppVersion keep their defaults until the sync ends.
            SynchronizeWithDbAsync();
        }

        /// <summary>
        /// Runs the database synchronization on a background thread so that it does not delay the start of the application.
        /// </summary>
        private async void SynchronizeWithDbAsync() => await Task.Run(async () => await SynchronizeWithDb());

        public bool EulaAccepted 
        { 
            get => eulaAccepted;
            set => eulaAccepted = value;
        }

        public string AppVersion { get; set; }

        public async Task SaveChangesAsync(string setting, string value)
        {
            // Upsert by key: the row with this key is updated if found, and a new row is inserted
            // otherwise.
            Setting dbSetting = await storageService.ReadFromDatabaseAsync<Setting>(e => e.Key == setting);

            if (dbSetting != null)
            {
                await UpdateSetting(dbSetting, value);
            }
            else
            {
                await CreateNewDbSetting(setting, value);
            }
        }

        private async Task UpdateSetting(Setting setting, string value)
        {
            setting.Value = value;
            await storageService.WriteToDatabaseAsync<Setting>(setting);
        }

        /// <summary>
        /// The constructor's and the login page's synchronisations run one after the other, so the
        /// two never both create the same setting.
        /// </summary>
        public async Task SynchronizeWithDb()
        {
            await synchronizing.WaitAsync();
            try
            {
                await SynchronizeSettings();
            }
            finally
            {
                synchronizing.Release();
            }
        }

        private async Task SynchronizeSettings()
        {
            Setting eulaSetting =
                await storageService.ReadFromDatabaseAsync<Setting>(e => e.Key == "eula_accepted");
            Setting appVersionSetting =
                await storageService.ReadFromDatabaseAsync<Setting>(e => e.Key == "app_version");

            if (eulaSetting != null)
            {
                // A stored value that is not boolean text leaves eulaAccepted false, because
                // TryParse writes false on failure, and the row is then rewritten as "False".
                if (!bool.TryParse(eulaSetting.Value, out eulaAccepted))
                {
                    await UpdateSetting(eulaSetting, EulaAccepted.ToString());
                }
            }
            else
            {
                // When no row exists yet, one is created from the in-memory flag.
                await CreateNewDbSetting("eula_accepted", EulaAccepted.ToString());
            }

            // The stored version wins over the in-memory one; the current AppVersion is written
            // only when no row exists.
            if (appVersionSetting != null)
            {
                AppVersion = appVersionSetting.Value;
            }
            else
            {
                await CreateNewDbSetting("app_version", AppVersion);
            }
        }

        private async Task CreateNewDbSetting(string key, string value)
        {
            await storageService.WriteToDatabaseAsync(new Setting()
            {
                Key = key,
                Value = value
            });
        }
    }
}
