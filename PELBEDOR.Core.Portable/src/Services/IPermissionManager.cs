namespace PELBEDOR.Core.Portable.Services
{
    using System.Threading.Tasks;

    /// <summary>
    /// Interface to manage the permissions of the user that has to be set
    /// </summary>
    public interface IPermissionManager
    {
        /// <summary>
        /// Checks the permissions the app requires and requests access to external storage.
        /// </summary>
        Task<bool> CheckPermission();

        Task<bool> GetExternalStoragePermission();
    }
}
