/*
 * Plain holder for the two My Mode Slider values, base damping and its gain.
 */
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public class MyModesModel : IMyModesModel
    {
        public Slider BaseDampingInMyMode { get; set; }
        public Slider BaseDampingGainInMyMode { get; set; }
    }
}
