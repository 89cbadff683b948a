/*
 * Holds the wizard's step entries: eight entries are built on the main thread, each with its own
 * set of icon states. An entry looks normal, disabled or selected according to the pages the
 * permission service reports as active. Each entry's PageChanged event is passed on as
 * PageChangeRequested. A permission change or a call to SetActiveStates recomputes the states, and
 * ChangeSelection marks one entry as selected and then calls AfterSelectionChanged.
 */
using System;
using System.Linq;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.Models;
using System.Collections.ObjectModel;
using PELBEDOR.Core.Portable.Models.Entities;
using Xamarin.Forms;
using GalaSoft.MvvmLight;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using PELBEDOR.Core.Portable.Adapter;
using MELTAZA.LANLEBEX.StandardControls;

namespace PELBEDOR.Core.Portable.ViewModels {
    /// <summary>
    /// Other view models reach it through IWizardViewModel, as UserLoginViewModel does when it
    /// starts demo mode.
    /// </summary>
    public class WizardViewModel : IWizardViewModel {

        #region Fields
        private readonly IFormsDevice formsDevice;
        /// <summary>
        /// Refers to the same collection as WizardEntries once the constructor's main-thread action
        /// has run.
        /// </summary>
        private ObservableCollection<WizardEntryModel> wizardEntries;
        #endregion

        #region Events and Actions
        public event PageChangedHandle PageChangeRequested;
        /// <summary>
        /// Optional callback, run at the end of ChangeSelection(int) after all button states are
        /// set.
        /// </summary>
        public Action AfterSelectionChanged { get; set; }
        #endregion

        #region Constructors and Initializers
        public WizardViewModel(IDirectPageNavigationPermissionService directPageNavigationService, IFormsDevice formsDevice) 
        {
            this.formsDevice = formsDevice;
            // The entries are built inside the action handed to BeginInvokeOnMainThread, and
            // WizardEntries is assigned only there, so it is null until that action has run.
            this.formsDevice.BeginInvokeOnMainThread(() =>
            {

                wizardEntries = new ObservableCollection<WizardEntryModel>()
                {
                    new WizardEntryModel(directPageNavigationService, "User Information", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.00_user_info_wizard_icon_", "normal", "select", "disabled", "tap"), "WizardEntryUserInfoPage"),
                    new WizardEntryModel(directPageNavigationService, "Calibration", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.01_wizard_calibration_icon_", "normal", "select", "disable", "Tap"),"WizardEntryCalibrationPage"),
                    new WizardEntryModel(directPageNavigationService, "Stance Phase", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.02_wizard_stand_phase_icon_", "normal", "select", "disabled", "tap"), "WizardEntryStancePhasePage"),
                    new WizardEntryModel(directPageNavigationService, "Optimization of Level Walking", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.03_wizard_opt_level_walking_icon_", "normal", "select", "disable", "tap"), "WizardEntryOptOfLevelWalkingPage"),
                    new WizardEntryModel(directPageNavigationService, "MyModes", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.04_wizard_modes_icon_", "normal", "select", "disable", "Tap"), "WizardEntryMyModesPage"),
                    new WizardEntryModel(directPageNavigationService, "General Settings", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.05_wizard_general_settings_icon_", "normal", "select", "disable", "tap"), "WizardEntryGeneralSettingsPage"),
                    new WizardEntryModel(directPageNavigationService, "Cockpit App Configuration", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.06_wizard_cockpit_app_icon_config_", "normal", "select", "disabled", "tap"), "WizardEntryCockpitAppConfigurationPage"),
                    new WizardEntryModel(directPageNavigationService, "Data Overview", ButtonStateSet.FromResource("PELBEDOR.Core.Portable.Resources.07_wizard_data_overview_icon_", "normal", "select", "disabled", "tap"), "WizardEntryDataOverviewoPage")
                };

                // Every entry's PageChanged goes through Item_PageChanged, so listeners subscribe
                // once to PageChangeRequested instead of to each entry.
                foreach (var item in wizardEntries)
                {
                    item.PageChanged += Item_PageChanged;
                }

                // A permission change recomputes every button state through SetActiveStates.
                directPageNavigationService.PermissionsChanged += DirectPageNavigationService_PermissionsChanged;

                // States are set on the new collection before WizardEntries exposes it.
                SetActiveStates(wizardEntries);

                WizardEntries = wizardEntries;
            });
            // Assigned outside the main-thread action; SetActiveStates reads it for every entry.
            PermissionService = directPageNavigationService;
        }
        #endregion

        #region Methods
        private void DirectPageNavigationService_PermissionsChanged(object sender, EventArgs e)
        {
            SetActiveStates();
        }

        /// <summary>
        /// An entry whose page is active keeps Selected and otherwise becomes Normal; an entry
        /// whose page is not active becomes Disabled even if it was selected. For example, a
        /// selected entry whose key drops out of the active pages ends up Disabled.
        /// </summary>
        public void SetActiveStates(ObservableCollection<WizardEntryModel> entriesOfWizard){
            foreach (var item in entriesOfWizard)
            {
                if(PermissionService.GetActivePages().Contains(item.pageKey))
                {
                    if(item.PelbedorButtonState != PelbedorButtonStates.Selected)
                    {
                        item.PelbedorButtonState = PelbedorButtonStates.Normal;
                    }
                }
                else
                {
                    item.PelbedorButtonState = PelbedorButtonStates.Disabled;
                }
            }
        }

        /// <summary>
        /// Works on the collection WizardEntries currently exposes, unlike the overload the
        /// constructor calls with its local collection.
        /// </summary>
        public void SetActiveStates()
        {
            SetActiveStates(WizardEntries);
        }

        private void Item_PageChanged(WizardEntryModel model)
        {
            // The entry is passed on unchanged; with no handler attached nothing happens.
            PageChangeRequested?.Invoke(model);
        }

        public void ChangeSelection(string pageKey)
        {
            // An unknown key gives index -1, which selects nothing and only refreshes the other
            // states.
            var item = WizardEntries.FirstOrDefault(x => x.pageKey == pageKey);
            if(item != null)
            {
                ChangeSelection(WizardEntries.IndexOf(item));
            }
            else
            {
                ChangeSelection(-1);
            }
        }

        /// <summary>
        /// The entry at index becomes Selected even if its page is not active. Every other entry
        /// gets Normal or Disabled from the active pages, which also clears any earlier selection.
        /// For example, index 2 of 8 selects the third entry and sets the other seven by
        /// permission.
        /// </summary>
        public void ChangeSelection(int index)
        {
            for (int i = 0; i < WizardEntries.Count; i++)
            {
                if (i == index)
                {
                    WizardEntries[i].PelbedorButtonState = PelbedorButtonStates.Selected;
                }
                else
                {
                    WizardEntries[i].PelbedorButtonState = PermissionService.GetActivePages().Contains(WizardEntries[i].pageKey) ? PelbedorButtonStates.Normal : PelbedorButtonStates.Disabled;
                }
            }

            AfterSelectionChanged?.Invoke();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Publicly settable; SetActiveStates() and ChangeSelection work on whatever collection it
        /// holds at the time.
        /// </summary>
        public ObservableCollection<WizardEntryModel> WizardEntries { get; set; }
        public IDirectPageNavigationPermissionService PermissionService { get; }
        /// <summary>
        /// Only stored here; no code in this class reads it.
        /// </summary>
        public double ScrollPosition { get; set; }
        #endregion
    }
}
