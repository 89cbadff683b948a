using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.Storage.Core.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MELTAZA.LANLEBEX.Storage.Core.Extensions;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    /// <summary>
    /// Common storage operations of OB apps
    /// </summary>
    public class OBStorageService : IStorageService
    {
        private const string DEFAULT_DATABASE_NAME = "pelbedor_database";

        private readonly IDatabaseService databaseService;

        public string DatabaseName { get; set; } = DEFAULT_DATABASE_NAME;

        public OBStorageService(IDatabaseService databaseService)
        {
            this.databaseService = databaseService;
        }

        /// <summary>
        /// Database service for direct database operations
        /// </summary>
        public IDatabaseService Database => databaseService;

        /// <summary>
        /// Run on logout by ClearSessionCacheAsync, in parallel, in no guaranteed order.
        /// </summary>
        private readonly List<Func<Task>> _cleanups = new List<Func<Task>>();

        /// <summary>
        /// Adds a cleanup task that will be executed while logging out user account
        /// </summary>
        public void AddCleanupTask(Func<Task> cleanup)
        {
            _cleanups.Add(cleanup);
        }

        /// <summary>
        /// Checks if the given key is stored in blobstorage
        /// </summary>
        public async Task<bool> BlobstorageContainsKeyAsync(string key)
        {
            var blob = await databaseService.GetAsync<BlobStorageEntity>(e => e.Key == key);
            return blob != null;
        }

        /// <summary>
        /// Checks if the given table contains any data that matches the predicate
        /// </summary>
        public async Task<bool> DatabaseContainsAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return (await ReadFromDatabaseAsync(predicate)) != null;
        }

        /// <summary>
        /// Checks if the given table contains any data that matches the provided entity
        /// </summary>
        public async Task<bool> DatabaseContainsAsync<T>(T entity) where T : new()
        {
            // Checking the table first avoids the lookup failing on a table that was never
            // created.
            if (!(await databaseService.TableExistsAsync<T>())) return false;
            // The primary key is read through reflection over the PrimaryKey attribute; a null key
            // finds no row.
            var item = await databaseService.GetAsync<T>(entity.GetPrimaryKey());
            return item != null;
        }

        /// <summary>
        /// Deletes the data with the given key from blob storage
        /// </summary>
        /// <param name="key">Unique key of the data</param>
        public async Task<bool> DeleteFromBlobstorageAsync(string key)
        {
            var blob = await databaseService.GetAsync<BlobStorageEntity>(e => e.Key == key);
            if (blob == null) return false;

            await databaseService.DeleteAsync(blob);
            return true;
        }

        /// <summary>
        /// Deletes the data from the given table
        /// </summary>
        public async Task<bool> DeleteFromDatabaseAsync<T>(T entity) where T : new()
        {
            // Returns false without deleting when the table or the row is missing.
            if (!(await this.DatabaseContainsAsync(entity))) return false;
            await databaseService.DeleteAsync(entity);
            return true;
        }

        /// <summary>
        /// Reads the object with the given key from blob storage. 
        /// If it is string, automatic conversion will be done
        /// </summary>
        /// <param name="key">Unique key of the data</param>
        public async Task<T> ReadFromBlobstorageAsync<T>(string key)
        {
            // Looks up by primary key; the key column is the blob key.
            var blob = await databaseService.GetAsync<BlobStorageEntity>(key);

            if (blob == null) return default(T);

            // Strings are stored raw, so they are returned without JSON parsing; other types are
            // JSON.
            if (typeof(T) == typeof(string))
                return (T)Convert.ChangeType(blob.Blob, typeof(T));
            return JsonConvert.DeserializeObject<T>(blob.Blob);
        }

        /// <summary>
        /// Reads the resulted row from the given table with the given predicate
        /// </summary>
        public async Task<T> ReadFromDatabaseAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            if (!(await databaseService.TableExistsAsync<T>())) return default(T);
            return await databaseService.GetAsync(predicate);
        }

        public async Task<IEnumerable<T>> ReadAllFromDatabaseAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            // Returns null, not an empty list, when the table does not exist.
            if (!(await databaseService.TableExistsAsync<T>())) return null;
            return await databaseService.GetAllAsync(predicate);
        }

        public async Task<IEnumerable<T>> ReadAllFromDatabaseAsync<T>() where T : new()
        {
            if (!(await databaseService.TableExistsAsync<T>())) return null;
            return await databaseService.GetAllAsync<T>();
        }
        /// <summary>
        /// Writes the given object to blob storage with the given key
        /// </summary>
        public async Task WriteToBlobstorageAsync<T>(string key, T obj, bool hasSessionLifetime = false)
        {
            var blob = new BlobStorageEntity() { Key = key, HasSessionLifetime = hasSessionLifetime };

            if (typeof(T) == typeof(string))
                blob.Blob = obj as string;
            else blob.Blob = JsonConvert.SerializeObject(obj);

            // Insert or update is chosen by an existing-row check on the key, so the whole entry,
            // including HasSessionLifetime, is overwritten.
            var existingObj = await databaseService.GetAsync<BlobStorageEntity>(key);
            if (existingObj != null)
                await databaseService.UpdateAsync(blob);
            else
                await databaseService.InsertAsync(blob);
        }

        /// <summary>
        /// Writes the object into database table. If the object exists in the table, it gets updated
        /// </summary>
        public async Task WriteToDatabaseAsync<T>(T entity) where T : new()
        {
            // CreateTableAsync is also called for an existing table without this row; for an
            // existing table it only migrates columns.
            if (!(await DatabaseContainsAsync(entity)))
            {
                await databaseService.CreateTableAsync<T>();
                await databaseService.InsertAsync(entity);
                return;
            }
            await databaseService.UpdateAsync(entity);
        }

        /// <summary>
        /// Deletes and recreates the entire database
        /// </summary>
        public async Task RecreateDatabaseAsync()
        {
            // The connection is closed and the file removed before reopening, so Initialize starts
            // from an empty database.
            await databaseService.DeleteDatabaseAsync(DatabaseName);
            await Initialize();
        }

        public async Task ClearSessionCacheAsync()
        {
            // Only blob entries marked with session lifetime are removed; other tables are left
            // for the cleanup tasks.
            var sessionEntities = (await databaseService.GetAllAsync<BlobStorageEntity>(e => e.HasSessionLifetime)).ToList();

            await databaseService.DeleteAllAsync(sessionEntities);

            // Awaits every cleanup; a failing cleanup surfaces with its own exception.
            await Task.WhenAll(_cleanups.Select(c => c()).ToArray());
        }

        /// <summary>
        /// Sets up the storage service
        /// </summary>
        public async Task Initialize()
        {
            await databaseService.OpenDatabaseAsync(DatabaseName);
            await databaseService.CreateTableAsync<BlobStorageEntity>();
        }
    }
}
