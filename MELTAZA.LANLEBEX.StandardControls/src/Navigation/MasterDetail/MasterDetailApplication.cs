using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Services;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail
{
    /// <summary>
    /// An app whose main page is a master-detail page: the menu of <see cref="MasterPage"/> on
    /// the side and the pages of the navigation service in the detail.
    /// </summary>
    public class MasterDetailApplication : Application
    {
        private MasterPage masterPage;

        /// <summary>
        /// The setup given to <see cref="InitializeMasterDetailNavigation"/>; null before.
        /// </summary>
        public MasterDetailNavigation MasterDetailNavigation { get; private set; }

        /// <summary>
        /// The menu lines; null until the menu is built.
        /// </summary>
        public List<SelectionLine> SelectionLines => masterPage?.SelectionLines;

        /// <summary>
        /// The section labels of the menu; null until the menu is built.
        /// </summary>
        public List<OBLabel> SectionLabels => masterPage?.SectionLabels;

        internal IOBNavigationService NavigationService { get; private set; }

        /// <summary>
        /// Builds the menu, makes the master-detail page the main page and shows the startup page.
        /// </summary>
        public async Task InitializeMasterDetailNavigation(MasterDetailNavigation navigation, IOBNavigationService navigationService)
        {
            MasterDetailNavigation = navigation;
            NavigationService = navigationService;
            masterPage = new MasterPage(navigation, this);
            var page = new MasterDetailPage { Master = masterPage, Detail = new NavigationPage() };
            page.IsPresentedChanged += (s, e) => SlideMenuHasMoved(page.IsPresented);
            MainPage = page;
            var startPage = navigation.StartupPageKey ?? navigation.HomePageKey;
            if (startPage != null) await navigationService.NavigateTo(startPage);
        }

        public void MasterPageSelectionLineIsVisible(string pageKey, bool isVisible)
        {
            var line = SelectionLines?.FirstOrDefault(l => l.PageKey == pageKey);
            if (line != null) line.IsVisible = isVisible;
        }

        public void MasterPageSelectionLineEnable(string pageKey, bool enable)
        {
            var line = SelectionLines?.FirstOrDefault(l => l.PageKey == pageKey);
            if (line != null) line.IsEnabled = enable;
        }

        /// <summary>
        /// Shows the home page, or the startup page when there is no home page.
        /// </summary>
        public Task NavigateToHomePage() =>
            NavigateTo(MasterDetailNavigation.HomePageKey ?? MasterDetailNavigation.StartupPageKey);

        /// <summary>
        /// Shows the page of <paramref name="pageKey"/>, closing the menu if the setup says so.
        /// </summary>
        public async Task NavigateTo(string pageKey)
        {
            if (MasterDetailNavigation.HideMenuAfterItemSelection && MainPage is MasterDetailPage page) page.IsPresented = false;
            await NavigationService.NavigateTo(pageKey);
        }

        /// <summary>
        /// Called when the menu opens or closes.
        /// </summary>
        public virtual void SlideMenuHasMoved(bool menuIsShown)
        {
        }
    }
}
