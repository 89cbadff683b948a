/*
 * Supplies the base database connection with the file path for a named database under the
 * MyDocuments special folder.
 */
using System;
using System.IO;
using MELTAZA.LANLEBEX.Storage.Core;

namespace PELBEDOR.Droid.Services
{
    public class DatabaseConnectionService_Droid : BaseDatabaseConnection
    {
        public DatabaseConnectionService_Droid(IDatabaseSecurityService databaseSecurityService) : base(databaseSecurityService)
        { }


        protected override string ComposePathInternal(string databaseName)
        {
            // For example, databaseName "app" gives "app.db3" in that folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $"{databaseName}.db3");
        }
    }
}
