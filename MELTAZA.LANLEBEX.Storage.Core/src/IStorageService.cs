using MELTAZA.LANLEBEX.Storage.Core.Entities;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    /// <summary>
    /// A service that provides access to mobile storage
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Database service implemented for the given database
        /// </summary>
        IDatabaseService Database { get; }

        /// <summary>
        /// The name of the database that will maintain persistancy of the app
        /// If it is not set, it gets pelbedor_database by default
        /// </summary>
        string DatabaseName { get; set; }

        /// <summary>
        /// Adds a cleanup task that will be executed while logging out user account
        /// </summary>
        void AddCleanupTask(Func<Task> cleanup);

        /// <summary>
        /// Clears all the records with HasSessionLifeTime = true from blobstorage and execute cleanup tasks.
        /// Not to delete any important data on logout
        /// </summary>
        Task ClearSessionCacheAsync();

        /// <summary>
        /// Checks if the given table contains any data that matches the predicate
        /// </summary>
        Task<bool> DatabaseContainsAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Checks if the given table contains any data that matches the provided entity
        /// </summary>
        Task<bool> DatabaseContainsAsync<T>(T entity) where T : new();

        /// <summary>
        /// Deletes the data with the given key from blob storage
        /// </summary>
        /// <param name="key">Unique key of the data</param>
        Task<bool> DeleteFromBlobstorageAsync(string key);

        /// <summary>
        /// Deletes the data from the given table
        /// </summary>
        Task<bool> DeleteFromDatabaseAsync<T>(T entity) where T : new();

        /// <summary>
        /// Initializes database structures for the first startup
        /// </summary>
        Task Initialize();

        /// <summary>
        /// Reads the object with the given key from blob storage. 
        /// If it is string, automatic conversion will be done
        /// </summary>
        /// <param name="key">Unique key of the data</param>
        Task<T> ReadFromBlobstorageAsync<T>(string key);

        /// <summary>
        /// Reads the resulted row from the given table with the given predicate
        /// </summary>
        Task<T> ReadFromDatabaseAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Reads and filters list from given table with given predicate
        /// </summary>
        Task<IEnumerable<T>> ReadAllFromDatabaseAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Recreates the entire database
        /// </summary>
        Task RecreateDatabaseAsync();

        /// <summary>
        /// Writes the given object to blob storage with the given key
        /// </summary>
        /// <param name="key">Unique key of the data</param>
        /// <param name="hasSessionLifetime">If true, the object is deleted when user logs out</param>
        Task WriteToBlobstorageAsync<T>(string key, T obj, bool hasSessionLifetime = false);

        /// <summary>
        /// Writes the object into database table. If the object exists in the table, it gets updated
        /// </summary>
        Task WriteToDatabaseAsync<T>(T entity) where T : new();

        /// <summary>
        /// Returns null, not an empty list, when the table does not exist.
        /// </summary>
        Task<IEnumerable<T>> ReadAllFromDatabaseAsync<T>() where T : new();
    }
}
