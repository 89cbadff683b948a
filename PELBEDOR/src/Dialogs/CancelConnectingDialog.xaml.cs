/*
 * Works as a dialog view that passes on a result from its binding context. Each time the binding
 * context changes, DialogResultProperty is rebound to the context's "DialogResult" path. When that
 * bound value changes to something non-null, OnPropertyChanged raises DialogResultAvailable with
 * it, so listeners are told without polling.
 */
using System;
using System.Runtime.CompilerServices;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Localization;

namespace PELBEDOR.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelConnectingDialog : ContentView, IOBDialog
    {
        public DialogResult? DialogResult
        {
            get { return (DialogResult?)GetValue(DialogResultProperty); }
            set { SetValue(DialogResultProperty, value); }
        }
        /// <summary>
        /// The default is null, so no result is raised until the bound source supplies a value.
        /// </summary>
        public static readonly BindableProperty DialogResultProperty = BindableProperty.Create("DialogResult", typeof(DialogResult?), typeof(CancelConnectingDialog), default(DialogResult?), BindingMode.OneWay);

        public CancelConnectingDialog()
        {
            InitializeComponent();
        }

        public void OnDialogResultAvailable(DialogResult result)
        {
            DialogResultAvailable?.Invoke(result);
        }

        public event DialogResultEventHandler DialogResultAvailable;

        private void CancelButton_OnClicked(object sender, EventArgs e)
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The binding is made again on every context change so that its source is always the
            // current context.
            this.SetBinding(DialogResultProperty, new Binding { Source = BindingContext, Path = "DialogResult" });
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A null value is skipped, so clearing the source's result raises no event.
            if (propertyName == DialogResultProperty.PropertyName)
            {
                if (DialogResult != null)
                {
                    OnDialogResultAvailable(DialogResult ?? MELTAZA.LANLEBEX.Core.Services.Dialogs.DialogResult.Cancel);
                }
            }
            // The base call comes after the event, so DialogResultAvailable handlers run before
            // the base property-change handling.
            base.OnPropertyChanged(propertyName);
        }
    }
}
