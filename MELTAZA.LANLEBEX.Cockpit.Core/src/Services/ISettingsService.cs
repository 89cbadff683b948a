using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// The app's own settings, kept in the Setting table.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Whether the user has accepted the EULA.
        /// </summary>
        Task<bool> GetEulaAcceptedAsync();

        Task SetEulaAcceptedAsync(bool accepted);
    }
}
