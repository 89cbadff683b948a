/*
 * Registers OBTextCell's Android renderer, an empty subclass of ViewCellRenderer, so the cell
 * renders as a plain view cell.
 */
using Android.Content;
using Android.Views;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(OBTextCell),
typeof(OBTextCellRenderer))]

namespace MELTAZA.LANLEBEX.StandardControls.Droid {
  public class OBTextCellRenderer :
    ViewCellRenderer {
  }
}
