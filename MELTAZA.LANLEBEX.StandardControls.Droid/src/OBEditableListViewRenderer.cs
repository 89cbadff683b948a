/*
 * Swaps the standard native list for a DraggableListView whose adapter reports dragged rows. Each
 * move is passed to the element's ReorderSource as old and new index, and the element's Editing
 * flag switches dragging on and off.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using MELTAZA.LANLEBEX.StandardControls.Droid.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
	public class OBEditableListViewRenderer : ListViewRenderer
	{
		private readonly Context context;
		private OBEditableListView listView;

		public OBEditableListViewRenderer(Context context) : base(context)
		{
			this.context = context;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> args)
		{
			base.OnElementChanged(args);

			if (Control != null)
			{
				if (args.OldElement == null)
				{
					listView = args.NewElement as OBEditableListView;
					// Must run before the adapter is built, so that Control below is the draggable
					// list and not the one the base renderer created.
					SetNativeControl(new DraggableListView(Application.Context));
                    // The 'as' cast gives null if the renderer was not made with an Activity.
                    DraggableListAdapter adapter = new DraggableListAdapter(context as Activity, args.NewElement, Control);
                    adapter.ItemMoved += (object sender, object item, int index, int newIndex) =>
                    {
						listView.ReorderSource(index, newIndex);
					};
                    Control.Adapter = adapter;
                }
            }
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Copied on each Editing change; the cast holds because the native control was
			// replaced with a DraggableListView.
			if (e.PropertyName == OBEditableListView.EditingProperty.PropertyName)
			{
				((DraggableListView) Control).ReorderingEnabled = listView.Editing;
			}
		}
	}
}
