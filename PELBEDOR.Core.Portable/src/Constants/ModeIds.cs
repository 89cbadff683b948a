/*
 * Numeric IDs 0 to 3 for the basic, training, freeze and my modes.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    public static class ModeIds
    {
        public const int basicMode = 0;
        public const int trainingMode = 1;
        public const int freezeMode = 2;
        public const int myMode = 3;
    }
}
