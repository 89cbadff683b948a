/*
 * Holds the two device sliders for base damping and its gain in my mode.
 */
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public interface IMyModesModel
    {
        Slider BaseDampingInMyMode { get; set; }

        Slider BaseDampingGainInMyMode { get; set; }
    }
}
