namespace PELBEDOR.Core.Portable.Models
{
    /// <summary>
    /// Length units the app settings offer, by their index in IAppSettingsModel.LengthUnitIndex.
    /// </summary>
    public enum LengthUnit
    {
        Meter = 0,
        Imperial = 1
    }
}
