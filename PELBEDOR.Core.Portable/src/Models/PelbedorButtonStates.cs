/*
 * Visual states of a button; IButtonStateSet picks an image for each one.
 */
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Models
{
    public enum PelbedorButtonStates
    {
        Normal,
        Selected,
        Disabled,
        Tapped
    }
}
