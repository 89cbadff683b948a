namespace MELTAZA.LANLEBEX.Core.Services
{
    /// <summary>
    /// A view model that wants to know when its page appears and disappears.
    /// </summary>
    public interface IPageLifeCycleListener
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
