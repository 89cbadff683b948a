using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public interface ISettingsService
    {
        /// <summary>
        /// If the EULA has been accepted, it will be saved in the settings and DB
        /// </summary>
        bool EulaAccepted { get; set; }

        /// <summary>
        /// The app version has to be stored in the settings in the DB
        /// </summary>
        string AppVersion { get; set; }

        /// <summary>
        /// Saves the changes in the local settings as well as it releases the save to DB, so there exist always the lates values.
        /// </summary>
        /// <param name="setting">Text that identifies the key.</param>
        /// <param name="value">The value that has to be stored.</param>
        Task SaveChangesAsync(string setting, string value);

        /// <summary>
        /// Brings the in-memory settings and the database into agreement.
        /// </summary>
        Task SynchronizeWithDb();
    }
}
