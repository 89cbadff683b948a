/*
 * A configuration view whose language field opens a selection dialog instead of taking typed
 * input. When the picker gains focus, the handler hides the keyboard and removes focus from the
 * picker. It then runs the view model's language dialog command, if one exists, and finally hides
 * the keyboard again through the completion handler.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PELBEDOR.Core.Portable.ViewModels;
using System;
using System.Threading.Tasks;

namespace PELBEDOR.Views.CockpitAppConfiguration
{
    public partial class CockpitAppConfigurationPageView : VisibilityAwareContentView
    {
        private readonly CockpitAppConfigurationViewModel viewModel;
        private readonly IKeyboardService keyboardService;

        public CockpitAppConfigurationPageView()
        {
            viewModel = App.ViewModelLocator.CockpitAppConfigurationViewModel;
            keyboardService = SimpleIoc.Default.GetInstance<IKeyboardService>();

            InitializeComponent();
        }

        private async void CockpitAppLanguage_OnFocused(object sender, EventArgs e)
        {
            await DismissKeyboard();
            CockpitAppLanguagePicker.Unfocus();
            var command = viewModel?.OpenDialogForCockpitAppLanguageCommand;
            if (command != null)
            {
                await command.Execute();
            }
            // Calling the completion handler directly hides the keyboard once more after the
            // dialog command has finished.
            CockpitAppLanguageFloatingEntryWithPicker_OnCompleted(this, EventArgs.Empty);
        }

        private void CockpitAppLanguageFloatingEntryWithPicker_OnCompleted(object sender, EventArgs e)
        {
            keyboardService?.HideKeyboard();
        }

        private Task DismissKeyboard()
        {
            // The hide is posted to the main thread with BeginInvokeOnMainThread. The returned
            // task completes once that work is queued, not once the keyboard is hidden.
            return Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (keyboardService != null)
                    {
                        await keyboardService.HideKeyboard();
                    }
                });
            });
        }
    }
}
