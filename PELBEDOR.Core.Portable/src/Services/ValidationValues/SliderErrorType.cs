namespace PELBEDOR.Core.Portable.Services.ValidationValues
{
    /// <summary>
    /// Slider errors the app tells apart, by the error code the device answers a slider write with.
    /// </summary>
    public enum SliderErrorType
    {
        /// <summary>
        /// The device's ruleset does not allow the slider to be changed (code 02h), so the app's
        /// settings do not fit the ruleset on the device.
        /// </summary>
        NotCompatible = 0x02
    }
}
