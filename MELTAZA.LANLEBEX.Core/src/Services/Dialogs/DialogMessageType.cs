namespace MELTAZA.LANLEBEX.Core.Services.Dialogs
{
    /// <summary>
    /// The kind of message a dialog shows.
    /// </summary>
    public enum DialogMessageType
    {
        Notification,
        Question,
        Warning,
        Confirm,
        OkCancel
    }
}
