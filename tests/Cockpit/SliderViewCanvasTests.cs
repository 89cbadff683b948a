using System.Linq;
using MELTAZA.LANLEBEX.Cockpit.Views.Controls;
using MELTAZA.LANLEBEX.StandardControls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// The settings page's controls: the slider ruler drawn into a bitmap, and the list of sliders.
    /// </summary>
    [Collection("Forms")]
    public class SliderViewCanvasTests
    {
        [Fact]
        public void MarkersStandWhereTheActualAndAdjustedValuesPutThem()
        {
            // Actual 50 with offsets -20..20 shows 30..70; 400 pixels between the 16 pixel paddings
            // give 10 pixels a value, so 50 lies at x 216 and the adjustment +10 at x 316.
            var canvas = new SliderViewCanvas(new MSlider { Min = 0, Max = 100, Low = -20, Hig = 20, Stp = 1, Act = 50 }, 1);
            using (var bitmap = new SKBitmap(432, 100))
            using (var surface = new SKCanvas(bitmap))
            {
                canvas.Draw(surface, 10);

                var actual = OBCorporateStandards.GetColorByObColor(OBColor.ObColGreyishBrown).ToSKColor();
                var adjusted = OBCorporateStandards.GetColorByObColor(OBColor.ObColCarbo).ToSKColor();
                // The actual marker points up at the ruler line (y 16) from below, the adjusted one down from above.
                Assert.Equal(actual, bitmap.GetPixel(216, 24));
                Assert.Equal(adjusted, bitmap.GetPixel(316, 4));
                Assert.NotEqual(actual, bitmap.GetPixel(316, 24));
                Assert.NotEqual(adjusted, bitmap.GetPixel(216, 4));
            }
        }

        [Fact]
        public void TemplatedScrollViewShowsItsItemsWhenTheTemplateComesAfterThem()
        {
            var view = new TemplatedScrollView { ItemsSource = new[] { "a", "b" } };
            view.ItemTemplate = new DataTemplate(() => new ViewCell { View = new Label() });

            Assert.Equal(new object[] { "a", "b" }, Assert.IsType<StackLayout>(view.Content).Children.Select(c => c.BindingContext));
        }
    }
}
