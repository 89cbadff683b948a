/*
 * Shows a dialog that hands one DialogResult to subscribers. The result comes either from the
 * cancel button or from a CustomDialogResult value bound from the view model. Both paths go
 * through OnDialogResultAvailable, which drops the binding before raising DialogResultAvailable.
 */
using PELBEDOR.Core.Portable.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Dialogs;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginDialog : ContentView, IOBDialog
	{
		public static readonly BindableProperty CustomDialogResultProperty = BindableProperty.Create(nameof(CustomDialogResult), typeof(DialogResult?), typeof(LoginDialog), null, BindingMode.OneWay);

		public DialogResult? CustomDialogResult
		{
			get => (DialogResult?)GetValue(CustomDialogResultProperty);
			set => SetValue(CustomDialogResultProperty, value);
		}

		public event DialogResultEventHandler DialogResultAvailable;

		public LoginDialog()
		{
			InitializeComponent();

			// OneWay binding: the view model's CustomDialogResult reaches this view and closes it.
			SetBinding(CustomDialogResultProperty, new Binding { Source = BindingContext, Path = nameof(CustomDialogResult) });
		}

		public void OnDialogResultAvailable(DialogResult result)
		{
			// Removing the binding first means later view-model changes no longer reach
			// CustomDialogResult, so they cannot raise the event again.
			RemoveBinding(CustomDialogResultProperty);
			DialogResultAvailable?.Invoke(result);
		}

		private void CancelButton_OnClicked(object sender, EventArgs e)
		{
			OnDialogResultAvailable(DialogResult.Cancel);
		}

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (propertyName == CustomDialogResultProperty.PropertyName)
			{
				// Null is the property's default and means no result yet, so nothing is raised.
				if (CustomDialogResult != null)
					OnDialogResultAvailable(CustomDialogResult ?? DialogResult.Invalid);
			}
			// The base call still runs for every property, so normal change notification is kept.
			base.OnPropertyChanged(propertyName);
		}
	}
}
