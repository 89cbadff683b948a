/*
 * Gives a mode tile click and press feedback: clicks pass the tile's data to the parent's
 * selection command, and touches shrink then restore the grid.
 */
using System;
using Xamarin.Forms;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Common;

namespace MELTAZA.LANLEBEX.Cockpit.Views.MyModes
{
	public partial class MyModePortrait : ContentView
	{
		void Button_OnClicked(object sender, EventArgs e)
		{
			// Does nothing unless the direct parent's context is a MyModesViewModel.
			MyModesViewModel viewModel = Parent.BindingContext as MyModesViewModel;
			if (viewModel != null) {
				viewModel.MyModeSelectedCommand.Execute (BindingContext);
			}
		}

		async void OBClickableStackLayout_OnTouchStarted(object sender, EventArgs e)
		{
			this.CancelAnimations ();
			await this.mainGrid.ScaleTo(0.85, 50, Easing.CubicOut);
		}

		async void OBClickableStackLayout_OnTouchStopped(object sender, EventArgs e)
		{
			this.CancelAnimations ();
			await this.mainGrid.ScaleTo(1.0, 200, Easing.CubicOut);
		}

	}
}
