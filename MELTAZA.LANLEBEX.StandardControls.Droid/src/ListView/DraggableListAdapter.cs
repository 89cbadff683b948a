using System.Collections;
using Android.App;
using Android.Views;
using Xamarin.Forms;
using AListView = Android.Widget.ListView;

namespace MELTAZA.LANLEBEX.StandardControls.Droid.ListView
{
    /// <summary>
    /// Tells of a row moved from <paramref name="index"/> to <paramref name="newIndex"/>.
    /// </summary>
    public delegate void ItemMovedEventHandler(object sender, object item, int index, int newIndex);

    /// <summary>
    /// The rows of a Forms list view in a <see cref="DraggableListView"/>: one per item of the
    /// element's source. A tapped row is selected on the element; a dragged row is reported by
    /// <see cref="ItemMoved"/>, whose handler reorders the source.
    /// </summary>
    public class DraggableListAdapter : Android.Widget.BaseAdapter
    {
        private readonly Activity activity;
        private readonly Xamarin.Forms.ListView element;
        private readonly AListView listView;

        public DraggableListAdapter(Activity activity, Xamarin.Forms.ListView element, AListView listView)
        {
            this.activity = activity;
            this.element = element;
            this.listView = listView;
            listView.ItemClick += (sender, e) => ((IListViewController)element).NotifyRowTapped(e.Position, null);
        }

        public event ItemMovedEventHandler ItemMoved;

        private IList Items => element.ItemsSource as IList;

        public override int Count => Items?.Count ?? 0;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent) =>
            convertView ?? new ViewGroup(parent?.Context ?? listView.Context);

        /// <summary>
        /// Reports the move of the row at <paramref name="index"/> to <paramref name="newIndex"/> and redraws.
        /// </summary>
        public void MoveItem(int index, int newIndex)
        {
            ItemMoved?.Invoke(this, Items[index], index, newIndex);
            NotifyDataSetChanged();
        }
    }
}
