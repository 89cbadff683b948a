/*
 * Contract for locating, opening and deleting named SQLite databases, with a replaceable source
 * for the connection key.
 */
using SQLite;
using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    public interface IDatabaseConnection
    {
        Task<SQLiteAsyncConnection> GetConnectionAsync(string databaseName);

        bool DeleteDatabase(string databaseName);
        string GetDatabasePath(string databaseName);
        void SetEncryptionProvider(IDatabaseSecurityService securityService);
    }
}
