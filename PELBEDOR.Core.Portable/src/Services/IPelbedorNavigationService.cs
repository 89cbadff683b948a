using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IPelbedorNavigationService
    {
        /// <summary>
        /// Navigate to a given page using the pageKey as reference and check the result.
        /// </summary>
        /// <param name="pageKey">The Page to navigate</param>
        /// <param name="parameter">The parameter that you want to pass</param>
        /// <returns></returns>
        Task<bool> NavigateToAndCheckResult(string pageKey, object parameter);
    }
}
