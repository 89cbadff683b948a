using MELTAZA.LANLEBEX.Storage.Core.Entities;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    /// <summary>
    /// A service that provides access to storage that is used for database operations
    /// </summary>
    public interface IDatabaseService
    {
        /// <summary>
        /// Deletes entire database
        /// </summary>
        Task<bool> DeleteDatabaseAsync(string databaseName);


        /// <summary>
        /// Connects to the database asynchronously
        /// </summary>
        Task OpenDatabaseAsync(string databaseName);

        /// <summary>
        /// Closes the database
        /// </summary>
        Task CloseDatabase();

        /// <summary>
        /// Creates table from entity
        /// </summary>
        Task<bool> CreateTableAsync<T>() where T : new();

        /// <summary>
        /// Deletes the given item
        /// </summary>
        Task<bool> DeleteAsync<T>(T entity) where T : new();

        /// <summary>
        /// Deletes all items with same type
        /// </summary>
        Task<bool> DeleteAllAsync(IEnumerable items);

        /// <summary>
        /// Drop table
        /// </summary>
        Task<bool> DropTableAsync<T>() where T : new();

        /// <summary>
        /// Gets the single item by primary key
        /// </summary>
        Task<T> GetAsync<T>(object pk) where T : new();

        /// <summary>
        /// Gets the first or default entity with given predicate
        /// </summary>
        Task<T> GetAsync<T>(Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Gets the all entities from data storage
        /// </summary>
        Task<List<T>> GetAllAsync<T>() where T : new();

        /// <summary>
        /// Gets a list of all entities with a predicate
        /// </summary>
        Task<List<T>> GetAllAsync<T>(Expression<Func<T, bool>> func) where T : new();

        /// <summary>
        /// Inserts the given item to the database
        /// </summary>
        Task<bool> InsertAsync(object item);

        /// <summary>
        /// Insert all entities to database.
        /// </summary>
        Task<bool> InsertAllAsync(IEnumerable itemList);

        /// <summary>
        /// Inserts the given item to the database. If conflict arises in the column's unique constraint, it replaces the existing value
        /// </summary>
        Task<bool> InsertOrReplaceAsync(object item);

        /// <summary>
        /// Updates the given item in the database
        /// </summary>
        Task<bool> UpdateAsync(object item);

        /// <summary>
        /// Updates all the given items in the database
        /// </summary>
        Task<bool> UpdateAllAsync(IEnumerable items);

        /// <summary>
        /// Checks if the table exists in the database
        /// </summary>
        Task<bool> TableExistsAsync<T>() where T : new();

        /// <summary>
        /// Sets the encryption provider for database operations
        /// </summary>
        void SetEncryptionProvider(IDatabaseSecurityService securityService);
    }
}
