/*
 * Shows a bound collection inside a scroll view by rebuilding a StackLayout of views created from
 * the template. Setting ItemsSource or ItemTemplate calls Render. A source that raises collection
 * change notifications is subscribed, and the previous source is unsubscribed, so any add, remove
 * or reset rebuilds the whole list.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Controls
{
	public class TemplatedScrollView : ScrollView
	{
		//ItemsSource
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create("ItemsSource",
				 typeof(IEnumerable),
				 typeof(TemplatedScrollView),
				 default(IEnumerable),
				 propertyChanged: BindingPropertyChanged,
				 defaultBindingMode: BindingMode.Default);

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		//ItemTemplate
		public static readonly BindableProperty ItemTemplateProperty =
			BindableProperty.Create("ItemTemplate",
				 typeof(DataTemplate),
				 typeof(TemplatedScrollView),
				 default(DataTemplate),
				 BindingMode.OneWay,
				 propertyChanged: (bindable, oldValue, newValue) => ((TemplatedScrollView)bindable).Render());

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		//Functions
		public void Render()
		{
			// Until both are set nothing is built, and the existing Content stays as it is.
			if (ItemTemplate == null || ItemsSource == null)
				return;

			// Only Vertical scrolling stacks items vertically, while Horizontal or Both gives a
			// horizontal stack.
			var stackLayout = new StackLayout()
			{
				Orientation = (Orientation == ScrollOrientation.Vertical) ? StackOrientation.Vertical : StackOrientation.Horizontal,
			};

			foreach (var item in ItemsSource)
			{
				// A child is added only when the template's content is a ViewCell; other content
				// is skipped for that item.
				if ((ItemTemplate.CreateContent()) is ViewCell viewCell)
				{
					viewCell.View.BindingContext = item;
					stackLayout.Children.Add(viewCell.View);
				}
			}
			Content = stackLayout;
		}

		private static void BindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			//Unsubscribe oldValues Changed callback
			if (oldValue?.GetType().GetTypeInfo().ImplementedInterfaces.Any(i => i == typeof(INotifyCollectionChanged)) == true)
				if (oldValue is INotifyCollectionChanged oldCollection)
					oldCollection.CollectionChanged -= ((TemplatedScrollView)bindable).OnCollectionChanged;

			//Subscribe newValues Changed callbacks
			if (newValue?.GetType().GetTypeInfo().ImplementedInterfaces.Any(i => i == typeof(INotifyCollectionChanged)) == true)
				if (newValue is INotifyCollectionChanged newCollection)
					newCollection.CollectionChanged += ((TemplatedScrollView)bindable).OnCollectionChanged;

			// Comparing references avoids a rebuild when the same collection instance is assigned
			// again.
			if (oldValue != newValue)
				((TemplatedScrollView)bindable).Render();
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Render();
		}
	}
}
