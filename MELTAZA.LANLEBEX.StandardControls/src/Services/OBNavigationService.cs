using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.StandardControls.Extensions;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Services
{
    /// <summary>
    /// Creates the page of a key and pushes it onto the detail's navigation stack (or the main
    /// page's, without master-detail). The first page, and a root <see cref="BasicPage"/>, start a new stack. With
    /// <see cref="SingleInstanceNavigation"/>, an older page of the same type leaves the stack.
    /// </summary>
    public class OBNavigationService : IOBNavigationService
    {
        public OBNavigationService() : this(new Dictionary<string, Type>())
        {
        }

        public OBNavigationService(Dictionary<string, Type> pages)
        {
            Pages = pages;
        }

        public Dictionary<string, Type> Pages { get; set; }

        public bool SingleInstanceNavigation { get; set; }

        public string CurrentPageKey { get; protected set; }

        public virtual Task NavigateTo(string pageKey) => NavigateTo(pageKey, null);

        /// <summary>
        /// Shows a new page of <paramref name="pageKey"/>, built with <paramref name="parameter"/> if one is given.
        /// </summary>
        public virtual async Task NavigateTo(string pageKey, object parameter)
        {
            var type = Pages[pageKey];
            var page = (Page)(parameter == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, parameter));
            var navigationPage = Application.Current.NavigationPage();
            if (navigationPage?.CurrentPage == null || (page as BasicPage)?.IsRoot == true)
            {
                Application.Current.SetNavigationPage(new NavigationPage(page));
            }
            else
            {
                var older = navigationPage.Navigation.NavigationStack.Where(p => p.GetType() == type).ToList();
                await navigationPage.PushAsync(page);
                if (SingleInstanceNavigation)
                {
                    foreach (var old in older) navigationPage.Navigation.RemovePage(old);
                }
            }
            CurrentPageKey = pageKey;
        }

        /// <summary>
        /// Returns to the page below the current one.
        /// </summary>
        public virtual async Task GoBack()
        {
            var navigationPage = Application.Current.NavigationPage();
            if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2) return;
            await navigationPage.PopAsync();
            CurrentPageKey = Pages.FirstOrDefault(p => p.Value == navigationPage.CurrentPage.GetType()).Key;
        }
    }
}
