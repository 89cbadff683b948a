/*
 * Settings read by SliderViewCanvas, which divides by Stp and clamps Act plus Low and Act plus Hig
 * into Min..Max.
 */
namespace MELTAZA.LANLEBEX.Cockpit.Views.Controls
{
    public class MSlider
    {
        public int Stp { get; set; }

        public int Act { get; set; }

        public int Min { get; set; }

        public int Low { get; set; }

        public int Max { get; set; }

        public int Hig { get; set; }

        public string MinLabel { get; set; }

        public string MaxLabel { get; set; }
    }
}
