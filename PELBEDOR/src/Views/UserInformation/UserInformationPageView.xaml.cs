/*
 * Code-behind for the user-information form. Its measurement fields are filled through view-model
 * dialogs instead of the soft keyboard. When a height, knee-angle, front-angle or knee-to-ground
 * field gets focus, the handler hides the keyboard and drops focus. It then awaits the matching
 * open-dialog command and hides the keyboard again. Both the view model and the keyboard service
 * are resolved from SimpleIoc.Default in the constructor. The view also keeps
 * BilateralFunctionCheckOption's SelectedIndex and OptionItemSelected in step.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.UserInformation
{
    public partial class UserInformationPageView : VisibilityAwareContentView
    {
        /// <summary>
        /// Resolved before InitializeComponent, so it is already set when any focus handler first
        /// runs.
        /// </summary>
        private readonly UserInformationViewModel viewModel;
        private readonly IKeyboardService keyboardService;

        public UserInformationPageView()
        {
            viewModel = SimpleIoc.Default.GetInstance<UserInformationViewModel>();
            keyboardService = SimpleIoc.Default.GetInstance<IKeyboardService>();
            InitializeComponent();
            BilateralFunctionCheckOption.OptionItemSelected = BilateralFunctionCheckOption.SelectedIndex;
        }

        /// <summary>
        /// Each focus handler uses the same order: hide the keyboard, drop focus so the entry
        /// cannot be typed into, await the dialog, then hide the keyboard again in case the dialog
        /// brought it back.
        /// </summary>
        private async void BodyHeightFeetPartEntry_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            BodyHeightFeetPartEntry.Unfocus();
            // The null-conditional lets the handler run without a view model or command, skipping
            // the dialog but still hiding the keyboard.
            var command = viewModel?.OpenDialogForBodyHeightFeetEntryCommand;
            if (command != null)
            {
                await command.Execute();
            }
            keyboardService?.HideKeyboard();
        }

        private async void BodyHeightInchPartEntry_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            BodyHeightInchPartEntry.Unfocus();
            var command = viewModel?.OpenDialogForBodyHeightInchEntryCommand;
            if (command != null)
            {
                await command.Execute();
            }
            keyboardService?.HideKeyboard();
        }

        private async void KneeExtensionAngle_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            KneeExtensionAngleFloatingEntryWithPicker.Unfocus();

            var command = viewModel?.OpenDialogForKneeExtensionAngleEntryCommand;
            if (command != null)
            {
                await command.Execute();
            }
            // Reuses the completion handler so that focus and completion both end with the
            // keyboard hidden.
            KneeExtensionAngleFloatingEntryWithPicker_OnCompleted(this, EventArgs.Empty);
        }

        private void KneeExtensionAngleFloatingEntryWithPicker_OnCompleted(object sender, EventArgs e)
        {
            keyboardService?.HideKeyboard();
        }

        private async void FrontAngle_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            FrontAngleFloatingEntryWithPicker.Unfocus();
            var command = viewModel?.OpenDialogForFrontAngleEntryCommand;
            if (command != null)
            {
                await command.Execute();
            }
            FrontAngleFloatingEntryWithPicker_OnCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// The returned task finishes as soon as the hide request is queued on the main thread, not
        /// when the keyboard is actually gone. Callers only await that queuing.
        /// </summary>
        private Task DismissKeyboard()
        {
            return Task.Run(() =>
            {
                // Keyboard calls go back to the main thread, because Task.Run moves this body onto
                // a pool thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (keyboardService != null)
                    {
                        await keyboardService.HideKeyboard();
                    }
                });

            });
        }

        private void FrontAngleFloatingEntryWithPicker_OnCompleted(object sender, EventArgs e)
        {
            keyboardService?.HideKeyboard();
        }

        private async void KneeToGroundDistanceInchPartEntry_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            KneeToGroundDistanceInchPartEntry.Unfocus();
            var command = viewModel?.OpenDialogForKneeToGroundDistanceInchEntryCommand;
            if (command != null)
            {
                await command.Execute();
            }
            keyboardService?.HideKeyboard();
        }

        private async void KneeToGroundDistanceFractionPartEntry_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            KneeToGroundDistanceFractionPartEntry.Unfocus();
            var command = viewModel?.OpenDialogForKneeGroundDistanceFractionEntryCommand;
            if (command != null)
            {
                await command.Execute();
            }
            keyboardService?.HideKeyboard();
        }

        /// <summary>
        /// Copies the chosen bilateral option into SelectedIndex; the null check covers a call
        /// before the control is assigned.
        /// </summary>
        private void OnBilateralFunctionOptionSelected(OBCheckOptionItem optionitem)
        {
            if (BilateralFunctionCheckOption != null)
            {
                BilateralFunctionCheckOption.SelectedIndex = BilateralFunctionCheckOption.OptionItemSelected;
            }
        }
    }
}
