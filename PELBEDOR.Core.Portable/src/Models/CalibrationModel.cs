/*
 * Holds the standing lower-leg inclination slider and whether calibration succeeded.
 */
namespace PELBEDOR.Core.Portable.Models {
    using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

    public class CalibrationModel : ICalibrationModel {
        public Slider LowerLegInclinationWhileStanding { get; set;}

        public bool IsSuccessfullyCalibrated { get; set; }
    }
}
