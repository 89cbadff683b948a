using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.MyModes
{
    /// <summary>
    /// The mode tiles of MyModesViewModel.Modes; each tile reaches the view model through its
    /// parent's binding context.
    /// </summary>
    public class MyModesView : ContentView
    {
        public MyModesView()
        {
            var tiles = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.SpaceAround, Padding = 10 };
            BindableLayout.SetItemTemplate(tiles, new DataTemplate(() => new MyModePortrait { WidthRequest = 150, HeightRequest = 150, Margin = 5 }));
            tiles.SetBinding(BindableLayout.ItemsSourceProperty, "Modes");
            Content = new ScrollView { Content = tiles };
        }
    }
}
