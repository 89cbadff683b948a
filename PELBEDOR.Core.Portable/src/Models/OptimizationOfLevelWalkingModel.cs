/*
 * Plain holder for three level-walking Slider values: yielding flexion resistance, extension
 * resistance and maximum swing function angle.
 */
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public class OptimizationOfLevelWalkingModel : IOptimizationOfLevelWalkingModel
    {
        public Slider YieldingFlexionResistance { get; set; }
        public Slider ExtensionResistance { get; set; }
        public Slider MaxSwingFunctionAngle { get; set; }
    }
}
