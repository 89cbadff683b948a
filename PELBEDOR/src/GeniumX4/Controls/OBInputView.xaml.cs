/*
 * Wraps a Syncfusion text input layout so that its container background follows the focus of the
 * inner input view. When the InputView property changes, the focus handlers move from the previous
 * view to the new one. FocusChanged then switches the container background between two theme
 * resources.
 */
using MELTAZA.LANLEBEX.StandardControls.Extensions;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GeniumX4.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OBInputView : SfTextInputLayout
    {
        /// <summary>
        /// Holds the view that currently has the focus handlers, so they can be removed later.
        /// </summary>
        View inputView;

        public OBInputView()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(this.InputView))
                ChangeInputView();
        }

        private void ChangeInputView()
        {
            if(this.inputView != null)
            {
                // Detaching from the old view stops it from changing this layout's background
                // after it is replaced.
                this.inputView.Focused -= FocusChanged;
                this.inputView.Unfocused -= FocusChanged;
            }            
            
            this.inputView = InputView;
            this.inputView.Focused += FocusChanged;
            this.inputView.Unfocused += FocusChanged;
           
        }

        private void FocusChanged(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                // SetDynamicResource takes the color by resource key, so it updates if the
                // resource changes.
                this.SetDynamicResource(SfTextInputLayout.ContainerBackgroundColorProperty, "OboGreen05");
                return;
            }
            this.SetDynamicResource(SfTextInputLayout.ContainerBackgroundColorProperty, "InputBackground");
        }
    }
}
