namespace PELBEDOR.Core.Portable.Models
{
    /// <summary>
    /// Weight units the app settings offer, by their index in IAppSettingsModel.WeightUnitIndex.
    /// </summary>
    public enum WeightUnit
    {
        Kilograms = 0,
        Pounds = 1
    }
}
