/*
 * Code-behind for the calibration view. It only loads the layout defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.Calibration
{
    public partial class CalibrationPageView
    {
        public CalibrationPageView()
        {
            InitializeComponent();
        }
    }
}
