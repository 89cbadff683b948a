/*
 * Supplies the image shown for each button state listed in PelbedorButtonStates.
 */
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Models
{
    public interface IButtonStateSet
    {
        ImageSource GetImageSourceForState(PelbedorButtonStates state);
    }
}
