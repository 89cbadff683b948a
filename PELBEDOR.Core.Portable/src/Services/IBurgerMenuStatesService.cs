/*
 * Updates the burger menu entries on login or demo mode, on startup or logout, and after the EULA
 * check, or all at once.
 */
namespace PELBEDOR.Core.Portable.Services
{
    public interface IBurgerMenuStatesService
    {
        void OnLoggedInOrInDemoMode();

        void OnStartupOrLoggedOut();

        void OnCheckIfEulaAccepted(bool isEulaAccepted);

        void SetEnableAllEntries(bool state);
    }
}
