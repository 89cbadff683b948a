namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data
{
    /// <summary>
    /// Normally used to mask wrong or unset values
    /// </summary>
    public enum DeviceErrorState
    {
        /// <summary>
        /// Set explicitly to -1 so that the default value 0 means Ok.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// The members after Unknown take the values 0 to 3 in declaration order, so reordering
        /// them changes their numeric values.
        /// </summary>
        Ok,
        Warning,
        Error,
        SeriousError
    };
}
