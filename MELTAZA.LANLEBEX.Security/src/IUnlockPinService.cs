/*
 * Contract for checking an unlock PIN for an app code and user.
 */
using Security.Data;

namespace MELTAZA.LANLEBEX.Security
{
    public interface IUnlockPinService
    {
        UnlockPinResult CheckUnlockPin(string appCode, string userName, string unlockPin);
    }
}
