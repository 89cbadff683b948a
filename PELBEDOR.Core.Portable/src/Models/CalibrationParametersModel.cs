/*
 * Holds roll and joint angles; DebuggerDisplay shows both values on one debugger line.
 */
using System.Diagnostics;

namespace PELBEDOR.Core.Portable.Models {
    [DebuggerDisplay("RollAngle: '{RollAngle}', JointAngle: '{JointAngle}'")]

    public class CalibrationParametersModel : ICalibrationParametersModel {
        public int RollAngle { get; set; }
        public int JointAngle { get; set; }
    }
}
