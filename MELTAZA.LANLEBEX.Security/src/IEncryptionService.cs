/*
 * Abstraction for string hashing, implemented by EncryptionService with MD5 hex output.
 */
namespace MELTAZA.LANLEBEX.Security
{    
    public interface IEncryptionService
    {
        string GetMd5Hash(string value);
    }
}
