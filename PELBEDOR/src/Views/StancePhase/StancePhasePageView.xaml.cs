/*
 * Hosts the stance-phase controls and keeps StandingFunctionTypeCheckOption's SelectedIndex and
 * OptionItemSelected in step.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.MasterEntities;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.StancePhase
{
    public partial class StancePhasePageView : VisibilityAwareContentView
    {
        public StancePhasePageView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the control exists, and starts OptionItemSelected
            // at the current SelectedIndex.
            StandingFunctionTypeCheckOption.OptionItemSelected = StandingFunctionTypeCheckOption.SelectedIndex;
        }

        /// <summary>
        /// Copies the chosen item back into SelectedIndex; the null check covers the handler firing
        /// before the control is assigned.
        /// </summary>
        private void OnCheckOptionItemSelected(OBCheckOptionItem optionitem)
        {
            if (StandingFunctionTypeCheckOption != null)
            {
                StandingFunctionTypeCheckOption.SelectedIndex = StandingFunctionTypeCheckOption.OptionItemSelected;
            }
        }
    }
}
