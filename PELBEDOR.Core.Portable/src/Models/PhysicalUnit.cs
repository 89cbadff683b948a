/*
 * Pairs a numeric value with a unit string; ToString joins them with a space unless
 * HasSpacingBeforeUnitString is set to false.
 */
namespace PELBEDOR.Core.Portable.Models
{
    public class PhysicalUnit
    {
        public string UnitString { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// Value is formatted with the current culture, so 2.5 may print as "2,5 kg".
        /// </summary>
        public override string ToString()
        {
            if (HasSpacingBeforeUnitString)
            {
                return Value.ToString() + " " + UnitString;
            }
            return Value.ToString() + UnitString;
        }

        public bool HasSpacingBeforeUnitString { get; set; } = true;
    }
}
