/*
 * Prepares the local SQLite store: it sets an encryption provider taken from the SimpleIoc
 * container, opens the database named by the storage service, and creates the four entity tables.
 * SQLite errors are logged to App Center analytics and crash tracking and not rethrown, so the
 * caller is not told that opening or table creation failed.
 */
using System;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Models.Entities;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Storage.Core;
using SQLite;

namespace PELBEDOR.Core.Portable.ConfigurationHelpers
{
    public class DatabaseConfiguration
    {
        public static async Task ConfigureDatabase(IStorageService storageService)
        {
            try
            {
                // Set before the open below, so the provider is already in place when the database
                // is opened.
                storageService.Database.SetEncryptionProvider(SimpleIoc.Default.GetInstance<IDatabaseSecurityService>());
                // A database named "PELBEDOR" is deleted before opening, so its content does not
                // survive this call.
                if (storageService.DatabaseName == "PELBEDOR")
                {
                    await storageService.Database.DeleteDatabaseAsync("PELBEDOR");
                }
                await storageService.Database.OpenDatabaseAsync(storageService.DatabaseName);

                //Explicitly create tables, that ensures the ID is set as primary key
                await storageService.Database.CreateTableAsync<LoginData>();
                await storageService.Database.CreateTableAsync<SessionData>();
                await storageService.Database.CreateTableAsync<LastConnectedDevices>();
                await storageService.Database.CreateTableAsync<Setting>();
            }
            catch (SQLiteException e)
            {
                // Only SQLiteException is caught here; any other exception type propagates to the
                // caller.
                Analytics.TrackEvent("CreateDb SQLiteException " + e.Message);
                Crashes.TrackError(e);
            }
        }
    }
}
