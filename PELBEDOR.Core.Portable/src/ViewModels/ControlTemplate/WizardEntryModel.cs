/*
 * Models one wizard entry button that leads to a page only while that page is active. On each tap
 * its command asks the permission service for the active pages and raises PageChanged with itself
 * only if its own page key is listed. Its images come from a ButtonStateSet picked by
 * PelbedorButtonState. Changing that state notifies bindings of the image and the other bound
 * properties.
 */
using System;
using System.Windows.Input;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.ViewModels.ControlTemplate
{
    public class WizardEntryModel : ViewModelBase
    {
        public readonly string pageKey;
        private readonly IDirectPageNavigationPermissionService directPageNavigationPermissionService;

        public WizardEntryModel(IDirectPageNavigationPermissionService directPageNavigationPermissionService, string pageKey)
        {
            this.directPageNavigationPermissionService = directPageNavigationPermissionService;

            this.pageKey = pageKey;
            // The check runs at tap time, so tapping an entry whose page is not active does
            // nothing and raises no event.
            Command = new Command(() =>
            {
                if (IsActive)
                {
                    PageChanged?.Invoke(this);
                }
            });
        }

        public WizardEntryModel(IDirectPageNavigationPermissionService directPageNavigationPermissionService,
            string pageKey, ImageSource imageSource)
            : this(directPageNavigationPermissionService, pageKey)
        {
            // Builds the state set from a single image; this constructor sets no automation id.
            this.States = new ButtonStateSet(imageSource);
        }

        public WizardEntryModel(IDirectPageNavigationPermissionService directPageNavigationPermissionService,
            string pageKey, ButtonStateSet states, string wizardEntriesAutomationId) : this(
            directPageNavigationPermissionService, pageKey)
        {
            this.States = states;
            this.WizardEntryAutomationId = wizardEntriesAutomationId;
        }

        public ICommand Command { get; }

        /// <summary>
        /// Recomputed from the permission service on every read, so it follows permission changes
        /// without a field of its own.
        /// </summary>
        public bool IsActive => this.directPageNavigationPermissionService.GetActivePages().Contains(pageKey);

        public ButtonStateSet States { get; set; }

        /// <summary>
        /// Image for the current button state, while ImageSourceTapped always uses the Tapped
        /// state.
        /// </summary>
        public ImageSource ImageSource => this.States.GetImageSourceForState(this.PelbedorButtonState);

        public ImageSource ImageSourceTapped => this.States.GetImageSourceForState(PelbedorButtonStates.Tapped);

        public string WizardEntryAutomationId { get; set; }

        private PelbedorButtonStates pelbedorButtonState;
        public PelbedorButtonStates PelbedorButtonState
        {
            get => this.pelbedorButtonState;
            set
            {
                // Returning early on an equal value keeps bindings from being notified when
                // nothing changed.
                if (this.pelbedorButtonState == value)
                {
                    return;
                }
                this.pelbedorButtonState = value;
                // IsActive and the automation id are notified along with the image, so bindings
                // re-read them whenever the button state changes.
                this.RaisePropertyChanged(nameof(PelbedorButtonState));
                this.RaisePropertyChanged(nameof(ImageSource));
                this.RaisePropertyChanged(nameof(this.IsActive));
                this.RaisePropertyChanged(nameof(this.WizardEntryAutomationId));
            }
        }

        public event PageChangedHandle PageChanged;
    }
}
