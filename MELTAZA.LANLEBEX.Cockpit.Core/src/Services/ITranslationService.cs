namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Gives view models the app's texts by key.
    /// </summary>
    public interface ITranslationService
    {
        string TranslateFromAppDb(string textItemId);
    }
}
