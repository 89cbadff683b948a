using System.Collections.Generic;

namespace MELTAZA.LANLEBEX.Cockpit.Services.Database
{
    /// <summary>
    /// Reads the components of the older Android store, which the platform keeps.
    /// </summary>
    public interface IDatabaseMigrationService
    {
        /// <summary>
        /// The stored components; none when there is no legacy store.
        /// </summary>
        IEnumerable<LegacyComponent> Migrate();

        void DeleteLegacyDatabase();
    }
}
