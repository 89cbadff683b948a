namespace MELTAZA.LANLEBEX.Cockpit.Core.Messages
{
    /// <summary>
    /// Sent through the messenger when the menu must be built again (e.g. after a device was bound
    /// or deleted).
    /// </summary>
    public class CreateMasterDetailMessage
    {
    }
}
