/*
 * A page that binds its view model at construction, sets a translated title, its content view and
 * a hidden back button, then passes appearing, disappearing and info-bar visibility changes on to
 * that view model.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using GalaSoft.MvvmLight.Ioc;

namespace MELTAZA.LANLEBEX.Cockpit.Views.ManageComponents
{
    public class ManageComponents : CockpitBasicPage
    {
        private readonly ManageComponentViewModel manageComponentViewModel;

        public ManageComponents()
        {
            // Bound first, so the field is set before any lifecycle override below can use it.
            this.manageComponentViewModel = ViewModelBinder.BindViewModel<ManageComponentViewModel>(this);

            Title = AppTranslate.Translate("nav_manage");
            MainContentView = new ManageComponentsView();
            NavigationBar.HideBackButton = true;
        }
        #region Default Function
        protected override void OnAppearing()
        {
            base.OnAppearing();
            manageComponentViewModel.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            manageComponentViewModel.OnDisappearing();
        }
        public override void InfoBarDetailIsShown(bool isShown)
        {
            base.InfoBarDetailIsShown(isShown);

            // The flag is inverted: showing the details sets InfoBarDetailsHidden to false.
            manageComponentViewModel.InfoBarDetailsHidden = !isShown;
        }
        #endregion
    }
}
