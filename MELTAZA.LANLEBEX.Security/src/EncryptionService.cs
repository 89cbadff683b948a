/*
 * Hashes a string's UTF-8 bytes with MD5 through PCLCrypto's WinRT-style API and returns the
 * digest as a hex string from CryptographicBuffer.
 */
using PCLCrypto;
using System.Linq;
using System.Text;

namespace MELTAZA.LANLEBEX.Security
{
    public class EncryptionService : IEncryptionService
    {
        /// <summary>
        /// Generates an MD5 hash from a given string
        /// </summary>
        public string GetMd5Hash(string input)
        {
            var hasher = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Md5);

            byte[] hash = hasher.HashData(Encoding.UTF8.GetBytes(input));

            return WinRTCrypto.CryptographicBuffer.EncodeToHexString(hash);
        }
    }
}
