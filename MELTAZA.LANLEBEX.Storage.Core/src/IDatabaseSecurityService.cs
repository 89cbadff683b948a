using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Storage.Core
{
    /// <summary>
    /// Database security provider interface
    /// </summary>
    public interface IDatabaseSecurityService
    {
        /// <summary>
        /// Gets the current encryption key
        /// </summary>
        Task<string> GetEncryptionKey();
        /// <summary>
        /// Generates encryption key
        /// </summary>
        Task<string> GenerateEncryptionKey();

        /// <summary>
        /// Gets the salt string that is used by encryption key
        /// </summary>
        Task<string> GetSaltAsync();
    }
}
