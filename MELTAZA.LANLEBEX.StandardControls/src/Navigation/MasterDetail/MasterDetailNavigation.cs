using System.Collections.Generic;

namespace MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail
{
    /// <summary>
    /// The setup of a master-detail app: its menu sections and the pages it starts with.
    /// </summary>
    public class MasterDetailNavigation
    {
        /// <summary>
        /// Whether choosing a menu line closes the menu.
        /// </summary>
        public bool HideMenuAfterItemSelection { get; set; }

        /// <summary>
        /// The key of the first page shown; the home page when null.
        /// </summary>
        public string StartupPageKey { get; set; }

        /// <summary>
        /// The key of the page <see cref="MasterDetailApplication.NavigateToHomePage"/> shows;
        /// the startup page when null.
        /// </summary>
        public string HomePageKey { get; set; }

        public List<NavigationSection> NavigationSections { get; set; } = new List<NavigationSection>();
    }

    /// <summary>
    /// A titled group of menu lines, each naming a page key.
    /// </summary>
    public class NavigationSection
    {
        public NavigationSection(string title)
        {
            Title = title;
        }

        public string Title { get; }

        /// <summary>
        /// The page keys and line titles, in menu order.
        /// </summary>
        public List<KeyValuePair<string, string>> Pages { get; } = new List<KeyValuePair<string, string>>();

        public void AddPage(string pageKey, string title)
        {
            Pages.Add(new KeyValuePair<string, string>(pageKey, title));
        }
    }
}
