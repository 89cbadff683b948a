namespace PELBEDOR.Core.Portable.Constants
{
    /// <summary>
    /// Possible connection errors that will be displayed by LoginPage.
    /// </summary>
    public enum PelbedorConnectionError
    {
        /// <summary>
        /// Only NoError means the connection succeeded.
        /// </summary>
        NoError,

        /// <summary>
        /// There was an error reading XML files.
        /// </summary>
        Xmlread,

        /// <summary>
        /// There is a connect error caused by incompatible firmwares in orthosis.
        /// </summary>
        CompatibilityError,

        /// <summary>
        /// There's an authentication error if e. g. central unit instead of orthosis unit has been connected.
        /// </summary>
        AuthenticationError,

        /// <summary>
        /// The protocol authentication failed, which is an error during the authentication procedure.
        /// </summary>
        ProtocolAuthenticationError,

        /// <summary>
        /// The user has canceled the connection process.
        /// </summary>
        Canceled,
        /// <summary>
        /// No further conditions are given in code for AuthTimeout and AddressNotResolvable.
        /// </summary>
        AuthTimeout,
        AddressNotResolvable
    }
}
