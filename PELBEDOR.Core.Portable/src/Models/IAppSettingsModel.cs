namespace PELBEDOR.Core.Portable.Models
{
    using System.Collections.Generic;

    /// <summary>
    ///     Application settings model.
    /// </summary>
    public interface IAppSettingsModel
    {
        /// <summary>
        /// All possible entries for weight unit selection.
        /// </summary>
        List<string> WeightUnitOptions { get; }

        /// <summary>
        /// All possible entries for length unit selection.
        /// </summary>
        List<string> LengthUnitOptions { get; }

        /// <summary>
        /// Currently selected weight unit.
        /// </summary>
        int WeightUnitIndex { get; set; }

        /// <summary>
        /// Currently selected length unit.
        /// </summary>
        int LengthUnitIndex { get; set; }
    }
}
