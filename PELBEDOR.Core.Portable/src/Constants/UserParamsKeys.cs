/*
 * Enums for the user body parameters and for min or max range errors, the latter taken by
 * ITextParsingService.
 */
using PELBEDOR.Core.Portable.ViewModels;

namespace PELBEDOR.Core.Portable.Constants
{
    public class UserParamsKeys
    {
        public enum Parameter
        {
            Height,
            Weight,
            KneeToGroundDistance
        }

        public enum ErrorType
        {
            Min,
            Max
        }
    }
}
