namespace PELBEDOR.Core.Portable.Services
{
    public interface IPlatformService
    {
        /// <summary>
        /// Gans the hashed password.
        /// </summary>
        /// <returns>The hashed password.</returns>
        /// <param name="input">Input.</param>
        /// <param name="salt">Salt.</param>
        string Sha512StringHash(string input, string salt);
    }
}
