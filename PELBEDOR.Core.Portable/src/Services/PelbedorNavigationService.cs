/*
 * Extends the base navigation service so that each forward, back and checked navigation first
 * passes through CheckNavigationConditions. That check may show a confirmation dialog about a
 * device mode change and cancels the navigation if the user declines. On success the target key is
 * copied into the connection manager. Page stacks come from the detail page when the main page is
 * a master-detail page, otherwise from the main page. Checking the stance phase through
 * NavigateToAndCheckResult also clears earlier stance phase pages from the stack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.ViewModels;
using CommonServiceLocator;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Services;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Services
{
    /// <summary>
    /// The main application navigation service. It asks the user for confirmation
    /// before navigations that change the active mode of the device.
    /// </summary>
    public class PelbedorNavigationService : OBNavigationService, IPelbedorNavigationService
    {
        private readonly ITranslator _translator;
        private readonly IOBDialogService _dialogService;
        private readonly IUIStateModel _iuiStateModel;
        private readonly IConnectionManager _connectionManager;

        public PelbedorNavigationService(ITranslator translator, IOBDialogService dialogService, IUIStateModel iuiStateModel, IConnectionManager connectionManager)
        {
            _translator = translator;
            _dialogService = dialogService;
            _iuiStateModel = iuiStateModel;
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// With a master-detail main page, the content pages live in the Detail navigation, so the
        /// stack and the back target are read from there.
        /// </summary>
        private static INavigation Navigation
        {
            get
            {
                if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
                {
                    return masterDetailPage.Detail.Navigation;
                }

                return Application.Current.MainPage.Navigation;
            }
        }

        /// <summary>
        /// Navigation
        /// </summary>
        public override async Task NavigateTo(string pageKey)
        {
            // A declined dialog ends the call without navigating; otherwise the two-argument
            // overload navigates with no parameter.
            if (!await CheckNavigationConditions(pageKey)) return;
            await NavigateTo(pageKey, null);
        }

        /// <summary>
        /// Return to Page
        /// </summary>
        public override async Task GoBack()
        {
            // The page just below the top of the stack is the one returned to; its type is mapped
            // back to a key through the registered Pages.
            Type pageType = Navigation
                .NavigationStack[Navigation.NavigationStack.Count - 2]
                .GetType();

            // An unregistered type yields a null key, which matches none of the entry cases,
            // though the checks for leaving the current page still apply.
            string returnToPageKey = Pages.FirstOrDefault(x => x.Value == pageType).Key;

            if (!await CheckNavigationConditions(returnToPageKey)) return;
            await base.GoBack();
        }

        /// <summary>
        /// Checks the navigation conditions for the given page. When navigating to the stance phase,
        /// every stance phase page already in the navigation stack is removed, as it may only exist once.
        /// </summary>
        public async Task<bool> NavigateToAndCheckResult(string pageKey, object parameter)
        {
            // Navigating again to the current page is refused, except for About and User Login,
            // which may be opened again.
            if (pageKey != "About" && pageKey == CurrentPageKey && pageKey != "User Login")
            {
                return false;
            }

            if (!await CheckNavigationConditions(pageKey)) return false;

            if (pageKey == "Stance Phase")
            {
                // Remove every instance in current stack if it is a stance phase page
                Page pageFromKey = (Page) Activator.CreateInstance(Pages[pageKey]);

                // The new instance is created only to get the registered page type; walking from
                // the top of the stack down keeps the indices of pages not yet visited valid while
                // pages are removed.
                for (int x = Navigation.NavigationStack.Count - 1; x >= 0; x--)
                {
                    Page page = Navigation.NavigationStack[x];

                    if (page.GetType() == pageFromKey.GetType())
                    {
                        Navigation.RemovePage(page);
                       
                        // Clearing the binding context detaches the removed page from its view
                        // model.
                        page.BindingContext = null;
                    }
                }
            }

            // Only the checks and the stack cleanup happen here; this method itself pushes no
            // page.
            return true;
        }

        /// <summary>
        /// <para>Asks the user to confirm a mode change when entering the calibration or the general settings
        /// page, or when leaving the calibration, my modes (with an active mode) or general settings page.</para>
        /// <para>Returns false if the user does not confirm.</para>
        /// </summary>
        private async Task<bool> CheckNavigationConditions(string pageKey)
        {
            // With the UI disabled, no dialog is shown and the navigation is always allowed.
            if (_iuiStateModel.IsUIEnabled)
            {
                // Set when a dialog was already shown for the target, so leaving the current page
                // does not ask a second time.
                bool alreadyAsked = false;

                switch (pageKey)
                {
                    case "Calibration":
                        alreadyAsked = true;

                        // Anything other than Ok, including closing the dialog, cancels entering
                        // calibration.
                        DialogResult calibrationEntered = await _dialogService.ShowDialog(
                            _translator.Translate("warn_align_mode_active_title"),
                            _translator.Translate("warn_align_mode_active_details"),
                            null,
                            _translator.Translate("str_ok"),
                            _translator.Translate("str_cancel"));

                        if (calibrationEntered != DialogResult.Ok)
                        {
                            return false;
                        }

                        break;

                    case "General Settings":

                        // Coming from calibration, entering general settings shows no dialog here;
                        // the leaving-calibration dialog below asks instead.
                        if (CurrentPageKey != "Calibration")
                        {
                            alreadyAsked = true;
                            DialogResult generalSettingsEntered = await _dialogService.ShowDialog(
                                _translator.Translate("str_mode_change"),
                                null,
                                null,
                                _translator.Translate("str_ok"),
                                _translator.Translate("str_cancel"));

                            if (generalSettingsEntered != DialogResult.Ok)
                            {
                                return false;
                            }
                        }

                        break;
                }

                // Leaving MyModes asks only while a mode other than the basic mode is active.
                if ((CurrentPageKey == "MyModes" &&
                     ServiceLocator.Current.GetInstance<MyModesViewModel>().ActiveModeId != ModeIds.basicMode)
                    || CurrentPageKey == "General Settings")
                {
                    // Example: moving from general settings to calibration already showed the
                    // calibration dialog, so this second prompt is skipped.
                    if (!alreadyAsked)
                    {
                        DialogResult modeWillChange = await _dialogService.ShowDialog(
                            _translator.Translate("str_mode_change"),
                            null,
                            null,
                            _translator.Translate("str_ok"),
                            _translator.Translate("str_cancel"));

                        // No = 2 , Cancel = 0  
                        if (modeWillChange == DialogResult.No || modeWillChange == DialogResult.Cancel)
                        {
                            return false;
                        }
                    }
                }

                if (CurrentPageKey == "Calibration")
                {
                    if (!alreadyAsked)
                    {
                        DialogResult calibrationLeft = await _dialogService.ShowDialog(
                            _translator.Translate("warn_align_mode_inactive_title"),
                            _translator.Translate("warn_align_mode_inactive_details"),
                            null,
                            _translator.Translate("str_ok"),
                            _translator.Translate("str_cancel"));

                        // Here only No and Cancel stop the navigation; any other result lets it
                        // proceed, unlike the entry checks, which require Ok.
                        if (calibrationLeft == DialogResult.No ||
                            calibrationLeft == DialogResult.Cancel)
                        {
                            return false;
                        }
                    }
                }
            }

            // This is reached on every allowed navigation, including when the UI is disabled, so
            // the connection manager always holds the target page key.
            _connectionManager.CurrentPageKey = pageKey;
            return true;
        }
    }
}
