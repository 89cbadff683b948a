using MELTAZA.LANLEBEX.Storage.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    /// <summary>
    /// Common database utilizations
    /// </summary>
    public class OBDatabaseService : IDatabaseService
    {

        /// <summary>
        /// Opening, deleting and path lookup are delegated here; this class only holds the open
        /// connection.
        /// </summary>
        private readonly IDatabaseConnection _dbProvider;
        SQLiteAsyncConnection _connection;

        /// <summary>
        /// Constructing required singletons
        /// </summary>
        /// <param name="provider">Database connection. Can be considered as storage provider</param>
        public OBDatabaseService(IDatabaseConnection provider)
        {
            _dbProvider = provider;
        }

        public void SetEncryptionProvider(IDatabaseSecurityService securityService)
        {
            this._dbProvider.SetEncryptionProvider(securityService);
        }

        /// <summary>
        /// Closes the held connection first so the file is not in use when it is deleted;
        /// _connection is not cleared here.
        /// </summary>
        public async Task<bool> DeleteDatabaseAsync(string databaseName)
        {
            if (_connection != null)
            {
                await _connection.CloseAsync();
            }
            return _dbProvider.DeleteDatabase(databaseName);
        }

        public async Task OpenDatabaseAsync(string dbName)
        {
            _connection = await _dbProvider.GetConnectionAsync(dbName);
        }

        /// <summary>
        /// Throws if no database was opened, unlike the data methods, which return a default value
        /// when _connection is null.
        /// </summary>
        public async Task CloseDatabase()
        {
            await _connection.CloseAsync();
            _connection = null;
        }


        /// <summary>
        /// Creates table from entity
        /// </summary>
        public async Task<bool> CreateTableAsync<T>() where T : new()
        {
            // Every data method returns false, default or an empty list when no database is open,
            // instead of throwing.
            if (_connection == null) return false;
            // Returns false when the table already existed and was only migrated, not just on
            // failure.
            return (await _connection.CreateTableAsync<T>()) == CreateTableResult.Created;
        }

        /// <summary>
        /// Deletes the given item asynchronously
        /// </summary>
        public async Task<bool> DeleteAsync<T>(T entity) where T : new()
        {
            if (_connection == null) return false;
            return (await _connection.DeleteAsync(entity)) > 0;
        }

        /// <summary>
        /// Removes the given records from database.
        /// </summary>
        public Task<bool> DeleteAllAsync(IEnumerable items)
        {
            // A null item list is reported as false without touching the database.
            if (_connection == null) return Task.FromResult(false);
            return (items == null)
                ? Task.FromResult(false)
                : Task.Factory.StartNew(() =>
                {
                    // Runs on a worker thread and holds the synchronous connection lock so the
                    // deletes do not interleave with other work on the same connection.
                    var sqlConnection = _connection.GetConnection();
                    using (sqlConnection.Lock())
                    {
                        // True when at least one row was removed; objects whose row is missing add
                        // zero.
                        return items.Cast<object>().Sum(objectToDelete => sqlConnection.Delete(objectToDelete)) > 0;
                    }
                });
        }

        public async Task<bool> DropTableAsync<T>() where T : new()
        {
            if (_connection == null) return false;
            // sqlite-net returns the change count of the last row statement, not of the drop, so
            // a drop that did not throw succeeded.
            await _connection.DropTableAsync<T>();
            return true;
        }
        /// <summary>
        /// Gets record by primary key
        /// </summary>
        public async Task<T> GetAsync<T>(object pk) where T : new()
        {
            if (_connection == null) return default(T);
            // FindAsync returns null rather than throwing when no row has this key.
            return await _connection.FindAsync<T>(pk);
        }

        /// <summary>
        /// Gets record by predicate
        /// </summary>
        public async Task<T> GetAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            if (_connection == null) return default(T);
            return await _connection.FindAsync<T>(predicate);
        }

        /// <summary>
        /// Gets a collection of all the items in storage asynchronously
        /// </summary>
        public async Task<List<T>> GetAllAsync<T>() where T : new()
        {
            if (_connection == null) return new List<T>();
            return await _connection.Table<T>().ToListAsync();
        }

        public async Task<List<T>> GetAllAsync<T>(Expression<Func<T, bool>> func) where T : new()
        {
            if (_connection == null) return new List<T>();
            return await _connection.Table<T>().Where(func).ToListAsync();
        }

        /// <summary>
        /// Adds a new entry to collection in the storage
        /// </summary>
        public async Task<bool> InsertAsync(object item)
        {
            if (_connection == null) return false;
            return (await _connection.InsertAsync(item)) > 0;
        }

        /// <summary>
        /// Inserts all items to database
        /// </summary>
        public async Task<bool> InsertAllAsync(IEnumerable itemList)
        {
            if (_connection == null) return false;
            return (await _connection.InsertAllAsync(itemList)) > 0;
        }

        /// <summary>
        /// Inserts a new entry to collection in the storage. Replaces the item if same primary key exists.
        /// </summary>
        public async Task<bool> InsertOrReplaceAsync(object item)
        {
            if (_connection == null) return false;
            return (await _connection.InsertOrReplaceAsync(item)) > 0;
        }

        /// <summary>
        /// Updates an entry in collection
        /// </summary>
        public async Task<bool> UpdateAsync(object item)
        {
            if (_connection == null) return false;
            // Only one affected row counts as success; zero means no row had the entity's primary
            // key.
            return (await _connection.UpdateAsync(item)) == 1;
        }

        /// <summary>
        /// Updates all items
        /// </summary>
        public async Task<bool> UpdateAllAsync(IEnumerable items)
        {
            if (_connection == null) return false;
            return (await _connection.UpdateAllAsync(items)) > 0;
        }


        /// <summary>
        /// Checks if a table exists
        /// </summary>
        public async Task<bool> TableExistsAsync<T>() where T : new()
        {
            // Any failure of the count query, including a missing table or no open connection, is
            // read as "table does not exist".
            try
            {
                await _connection.Table<T>().CountAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
