/*
 * Hosts an ImprintInfoView as the page content, gets its view model from ViewModelBinder, and sets
 * a translated title. Page appearing and closing are passed on to the hosted view, and info-bar
 * detail visibility is written to the view model.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.ImprintInfo
{
    public class ImprintInfo : CockpitBasicPage
    {
        private readonly ImprintInfoView view;

        private readonly ImprintInfoViewModel viewModel;

        public ImprintInfo()
        {
            viewModel = ViewModelBinder.BindViewModel<ImprintInfoViewModel>(this);

            Title = AppTranslate.Translate("nav_about");

            // The field and MainContentView hold the same instance, so the forwarded lifecycle
            // calls reach the view actually shown.
            MainContentView = view = new ImprintInfoView();

            NavigationBar.HideBackButton = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            view?.OnAppearing();
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();

            view?.PageClosing();
        }

        public override void InfoBarDetailIsShown(bool isShown)
        {
            base.InfoBarDetailIsShown(isShown);
            
            // The view model flag means hidden, so it is the inverse of isShown.
            viewModel.InfoBarDetailsHidden = !isShown;
        }
    }
}
