namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Type of the slider
    /// </summary>
    public enum SliderType
    {
        /// <summary>
        /// The values are explicit and not continuous; Sleep is 8, not 2.
        /// </summary>
        Range = 0,
        RangeTemp = 1,
        Sleep = 8
    }
}
