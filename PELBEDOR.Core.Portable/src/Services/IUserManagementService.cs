using PELBEDOR.Core.Portable.Models.Entities;
using Security.Data;
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    /// <summary>
    /// Holds the registered user and the current login state shared across the app.
    /// </summary>
    public interface IUserManagementService
    {
        int CurrentlyRegisteredUserId { get; set; }

        LoginData CurrentlyRegisteredUser { get; set; }

        Task CreateOrUpdateUserDataAsync(LoginData currentUser);

        /// <summary>
        /// Synchronous check; the second argument may be either the unlock PIN or the account
        /// password.
        /// </summary>
        bool CheckUnlockPin(string userName, string unlockPinOrPassword);

        Task<UserLoginState> Login(LoginData currentUser);

        Task<UserLoginState> Logout();

        UserLoginState LoginState { get; set; }

        /// <summary>
        /// Turns a registered user into a login state, one of None, Failed or LoggedIn.
        /// </summary>
        Task<UserLoginState> ProcessLoginResult(LoginData registeredUser);

        UnlockPinResult UnlockPinResult { get; set; }
    }

    public enum UserLoginState
    {
        /// <summary>
        /// No login action processed, initial state.
        /// </summary>
        None,
        /// <summary>
        /// A login trial has been made, but it was not possible to login with given access information.
        /// </summary>
        Failed,
        /// <summary>
        /// User is properly logged in.
        /// </summary>
        LoggedIn
    }
}
