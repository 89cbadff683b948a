using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IAppLifecycleService
    {
        /// <summary>
        /// Needed for and/or called by Xamarin Lifecycle methods.
        /// </summary>
        /// <value>The app lifecycle state service.</value>
        Task OnSleep();

        /// <summary>
        /// Each method maps to the Xamarin.Forms lifecycle callback of the same name.
        /// </summary>
        Task OnResume();

        Task OnStart();

        /// <summary>
        /// Operating system the app runs on.
        /// </summary>
        OperatingSystem OperatingSystem { get; }
    }
}
