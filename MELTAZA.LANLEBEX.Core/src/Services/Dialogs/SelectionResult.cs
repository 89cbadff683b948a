namespace MELTAZA.LANLEBEX.Core.Services.Dialogs
{
    /// <summary>
    /// How a selection dialog was closed.
    /// </summary>
    public enum SelectionResultType
    {
        OK,
        Cancel
    }

    /// <summary>
    /// The answer of a selection dialog: how it was closed and the item chosen (null unless OK).
    /// </summary>
    public class SelectionResult
    {
        public SelectionResultType SelectionResultType { get; set; }

        public object SelectedItem { get; set; }
    }
}
