/*
 * Opens keyed SQLite connections and deletes database files. The file location comes from the
 * subclass through ComposePathInternal, which GetDatabasePath forwards to. The key comes from the
 * security service, given to the constructor or to SetEncryptionProvider. When no key is stored, a
 * new one is generated. Deletion resets the sqlite-net connection pool before removing the file.
 */
using System.Threading.Tasks;
using SQLite;
using System.IO;
using static SQLite.SQLiteOpenFlags;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    /// <summary>
    /// Base database connection
    /// </summary>
    public abstract class BaseDatabaseConnection : IDatabaseConnection
    {
        private IDatabaseSecurityService databaseSecurityService;
        public BaseDatabaseConnection(IDatabaseSecurityService databaseSecurityService)
        {
            this.databaseSecurityService = databaseSecurityService;
        }

        /// <summary>
        /// This constructor leaves the security service null, so SetEncryptionProvider must be
        /// called before GetConnectionAsync.
        /// </summary>
        public BaseDatabaseConnection() { }

        /// <summary>
        /// Creates a connection asynchronously
        /// </summary>
        public async Task<SQLiteAsyncConnection> GetConnectionAsync(string databaseName)
        {
            var dbEncryptionKey = await databaseSecurityService.GetEncryptionKey();
            // A null or empty stored key triggers generation, and the generated key is used for
            // this connection.
            if (string.IsNullOrEmpty(dbEncryptionKey)) dbEncryptionKey = await databaseSecurityService.GenerateEncryptionKey();

            // The true argument makes sqlite-net store DateTime values as ticks.
            return new SQLiteAsyncConnection(new SQLiteConnectionString(GetDatabasePath(databaseName), true, key: dbEncryptionKey));
        }


        /// <summary>
        /// Deletes database from SQLite storage.
        /// </summary>
        public bool DeleteDatabase(string databaseName)
        {
            // terminate existing connection
            SQLiteAsyncConnection.ResetPool();

            // already deleted? be safe
            if (!File.Exists(GetDatabasePath(databaseName)))
                return false;

            // delete database
            File.Delete(GetDatabasePath(databaseName));
            return true;
        }

        public string GetDatabasePath(string databaseName)
        {
            return ComposePathInternal(databaseName);
        }

        public void SetEncryptionProvider(IDatabaseSecurityService securityService)
        {
            this.databaseSecurityService = securityService;
        }

        protected abstract string ComposePathInternal(string databaseName);
    }
}
