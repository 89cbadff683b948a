/*
 * Holds three device sliders for level walking: yielding flexion resistance, extension resistance
 * and MaxSwingFunctionAngle.
 */
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public interface IOptimizationOfLevelWalkingModel
    {
        Slider YieldingFlexionResistance { get; set; }

        Slider ExtensionResistance { get; set; }

        Slider MaxSwingFunctionAngle { get; set; }
    }
}
