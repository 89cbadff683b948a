/*
 * A wizard action bar that takes its view model through a bindable property and uses it as its own
 * BindingContext. On phones it writes every scroll offset into the view model's ScrollPosition,
 * and it hands the view model a callback that scrolls back to that stored offset after a selection
 * change.
 */
using PELBEDOR.Core.Portable.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardActionBar : ContentView
    {
        public static BindableProperty WizardViewModelProperty = BindableProperty.Create(nameof(WizardViewModel), typeof(IWizardViewModel), typeof(WizardActionBar), null);
        public IWizardViewModel WizardViewModel
        {
            get => (IWizardViewModel)GetValue(WizardViewModelProperty);
            set => SetValue(WizardViewModelProperty, value);
        }

        public WizardActionBar()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // A WizardViewModel change is handled here, and base.OnPropertyChanged is skipped for
            // it. Every other property goes to the base handler.
            if (propertyName == nameof(WizardViewModel))
            {
                BindingContext = WizardViewModel;

                if (Device.Idiom == TargetIdiom.Phone && WizardViewModel != null)
                {
                    WizardViewModel.AfterSelectionChanged = new Action(ScrollToSelectedItem);
                    // The handler is removed before it is added, so setting the view model more
                    // than once leaves exactly one subscription.
                    this.ScrollView.Scrolled -= ScrollViewOnScrolled;
                    this.ScrollView.Scrolled += ScrollViewOnScrolled;
                }
            }
            else
            {
                base.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Stores the vertical offset, so a bar scrolled to 240 leaves ScrollPosition at 240.
        /// </summary>
        private void ScrollViewOnScrolled(object sender, ScrolledEventArgs e)
        {
            if (WizardViewModel != null)
            {
                WizardViewModel.ScrollPosition = e.ScrollY;
            }
        }

        /// <summary>
        /// Scrolls with animation back to the stored ScrollPosition, for example 240, and does not
        /// wait for the scroll to finish.
        /// </summary>
        private void ScrollToSelectedItem()
        {
            if (WizardViewModel != null)
            {
                ScrollView.ScrollToAsync(0, WizardViewModel.ScrollPosition, true); 
            }
        }
    }
}
