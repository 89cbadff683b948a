namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel.DeviceBindingWizard
{
    /// <summary>
    /// The steps of the device binding wizard, in their order.
    /// </summary>
    public enum DbwStep
    {
        Preparation,
        DeviceList,
        PinCode,
        SerialNumber,
        LoadingData,
        Finished,
        RegistrationFailed
    }
}
