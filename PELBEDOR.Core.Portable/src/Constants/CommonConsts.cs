/*
 * Unit conversion factors: pounds per kilogram and centimetres per inch, e.g. 70 kg × 2.20462 ≈
 * 154.3 lbs.
 */
namespace PELBEDOR.Core.Portable.Constants
{
    public class CommonConsts
    {
        public const double KG_TO_LBS_FACTOR = 2.20462;
        public const double CM_TO_INCH_FACTOR = 2.54;
    }
}
