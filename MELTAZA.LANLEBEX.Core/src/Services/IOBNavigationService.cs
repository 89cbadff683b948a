using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.Core.Services
{
    /// <summary>
    /// Navigates between the pages registered by key.
    /// </summary>
    public interface IOBNavigationService
    {
        /// <summary>
        /// The page type of each key.
        /// </summary>
        Dictionary<string, Type> Pages { get; set; }

        /// <summary>
        /// When true, navigating to a key whose page is already on the stack returns to that page
        /// instead of creating a second one.
        /// </summary>
        bool SingleInstanceNavigation { get; set; }

        /// <summary>
        /// The key of the page shown last.
        /// </summary>
        string CurrentPageKey { get; }

        Task NavigateTo(string pageKey);

        Task NavigateTo(string pageKey, object parameter);

        Task GoBack();
    }
}
