/*
 * Calibration data: the lower-leg inclination slider read while standing, and a flag for whether
 * calibration succeeded.
 */
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public interface ICalibrationModel
    {
        MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model.Slider LowerLegInclinationWhileStanding { get; set; }
        bool IsSuccessfullyCalibrated { get; set; }
    }
}
