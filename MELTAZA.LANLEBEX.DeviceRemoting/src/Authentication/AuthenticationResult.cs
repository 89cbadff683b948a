namespace MELTAZA.LANLEBEX.DeviceRemoting.Authentication
{
    /// <summary>
    /// The outcome of a simple authentication; success is read under three names.
    /// </summary>
    public enum AuthenticationResultType
    {
        Failed,
        Success,
        Successful = Success,
        Authenticated = Success,
        /// <summary>No channel reached the device.</summary>
        AddressingFailed
    }

    public class AuthenticationResult
    {
        public AuthenticationResultType Result { get; set; }

        /// <summary>The token the device issued for a PIN, to authenticate with next time.</summary>
        public byte[] Token { get; set; }
    }
}
