/*
 * Hashes the input followed directly by the salt, with no separator, as UTF-8 bytes with SHA-512,
 * and returns the 64-byte digest as 128 lowercase hexadecimal characters.
 */
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using Xamarin.Forms;
using System.Text;
using System.Security.Cryptography;

namespace PELBEDOR.Core.Portable.Services
{
    public class PlatformService : IPlatformService
    {
        public string Sha512StringHash(string input, string salt)
        {
            var sha512 = new SHA512Managed();
            var hash = sha512.ComputeHash(Encoding.UTF8.GetBytes(input + salt));
            var stringBuilder = new StringBuilder();

            foreach (byte x in hash)
            {
                stringBuilder.Append(x.ToString("x2"));
            }

            return stringBuilder.ToString();
        }
    }
}
