using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    /// <summary>
    /// Interface provides Funtion to similuate Softkeystah for Android devices 
    /// </summary>
    public interface ISystemService
    {
        /// <summary>
        /// Enables or disables idle behaviour, such as screen timeout.
        /// </summary>
        void IdleSettings(bool enableIdle);

        /// <summary>
        /// If true, only the task with root activity is moved to background, all others
        /// are not moved e.g.when splash screen is swiped away.
        /// If false, all tasks are moved to background.
        /// </summary>
        void MoveTaskToBackground(bool nonRoot);

        /// <summary>
        /// Closes the application from the code
        /// </summary>
        void CloseApplication();

        /// <summary>
        /// Checks if the location is enabled
        /// </summary>
        bool IsLocationEnabled { get; }

        /// <summary>
        /// Requests to enable location
        /// </summary>
        Task<bool> RequestEnableLocationAsync();
    }
}
