namespace PELBEDOR.Core.Portable.Constants
{
    public static class StringKeys
    {
        /// <summary>
        /// Placeholder to indicate not available information
        /// </summary>
        public const string NA_STRING_KEY = "—";

        /// <summary>
        /// Separator placed between a label and its value.
        /// </summary>
        public const string COLON_STRING = ": ";

        /// <summary>
        /// Placeholder to indicate an angle
        /// </summary>
        public const string ANGLE_STRING = "°";
    }
}
