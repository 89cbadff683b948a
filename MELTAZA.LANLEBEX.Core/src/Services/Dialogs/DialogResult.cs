namespace MELTAZA.LANLEBEX.Core.Services.Dialogs
{
    /// <summary>
    /// The answer of a dialog. Callers read one answer under several names, so the names of one
    /// answer share a value: Yes = Positive = Ok = OK, and Cancel = Canceled = Negative.
    /// </summary>
    public enum DialogResult
    {
        Cancel = 0,
        Canceled = Cancel,
        Negative = Cancel,
        Yes = 1,
        Positive = Yes,
        Ok = Yes,
        OK = Yes,
        No = 2,
        Neutral = 3,
        Aborted = 4,
        Confirmed = 5,
        Transfer = 6,
        Invalid = 7
    }

    /// <summary>
    /// Raised by a dialog when its answer is known.
    /// </summary>
    public delegate void DialogResultEventHandler(DialogResult result);
}
