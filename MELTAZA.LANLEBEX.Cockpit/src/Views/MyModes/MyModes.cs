/*
 * Root page for the modes screen, shown without a back button, that binds a MyModesViewModel,
 * hosts a MyModesView on it, and passes page-appearing and info-bar visibility events on to that
 * view model.
 */
using Xamarin.Forms;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Common;

namespace MELTAZA.LANLEBEX.Cockpit.Views.MyModes
{
	public class MyModes : CockpitBasicPage
	{
		private readonly MyModesViewModel mymodesViewModel;
		
		public MyModes()
		{
			IsRoot = true;
			DeepSleepModeSupport = true;
			Title = string.Empty;
			
			mymodesViewModel = ViewModelBinder.BindViewModel<MyModesViewModel>(this);
			this.MainContentView = new MyModesView() { BindingContext = mymodesViewModel };
			this.NavigationBar.HideBackButton = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		
			mymodesViewModel.OnAppearing();
		}

		public override void InfoBarDetailIsShown(bool isShown)
		{
			base.InfoBarDetailIsShown(isShown);
			// The view model stores the inverse, so shown details mean hidden is false.
			mymodesViewModel.InfoBarDetailsHidden = !isShown;

		}

	}
}
