/*
 * Calibration readings as integer roll and joint angles, returned by ReadCalibrationStateAsync.
 */
namespace PELBEDOR.Core.Portable.Models
{
    public interface ICalibrationParametersModel
    {
        int RollAngle { get; set; }

        int JointAngle { get; set; }
    }
}
