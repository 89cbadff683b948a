namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model
{
    /// <summary>
    /// Official device service date types
    /// </summary>
    public enum ServiceDate
    {
        /// <summary>
        /// The values count from 0 in declaration order, so reordering changes what each number
        /// means.
        /// </summary>
        LastService,
        NextService,
        InitialOperation,
        Cpo1,
        Cpo2
    }
}
