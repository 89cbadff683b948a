using System.Collections.Generic;
using System.IO;
using Android.Content;
using MELTAZA.LANLEBEX.Cockpit.Services.Database;
using SQLite;

namespace MELTAZA.LANLEBEX.Cockpit.Droid.Services
{
    /// <summary>
    /// Reads the "Component" table of the store the older Android app kept in its files folder,
    /// and deletes that store after the migration.
    /// </summary>
    public class DatabaseMigrationService_Droid : IDatabaseMigrationService
    {
        public const string LEGACY_DATABASE_NAME = "cockpit.db";

        private readonly Context context;

        public DatabaseMigrationService_Droid(Context context)
        {
            this.context = context;
        }

        private string LegacyDatabase => Path.Combine(context.FilesDir.AbsolutePath, LEGACY_DATABASE_NAME);

        public IEnumerable<LegacyComponent> Migrate()
        {
            if (!File.Exists(LegacyDatabase))
            {
                return new List<LegacyComponent>();
            }

            using (var connection = new SQLiteConnection(LegacyDatabase, SQLiteOpenFlags.ReadOnly))
            {
                return connection.Query<LegacyComponent>("SELECT Id, DeviceName, DeviceAddress, Password, Model, Name FROM Component");
            }
        }

        public void DeleteLegacyDatabase()
        {
            File.Delete(LegacyDatabase);
        }
    }
}
