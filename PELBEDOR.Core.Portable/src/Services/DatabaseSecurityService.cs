using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Storage.Core;
using Xamarin.Essentials;

namespace PELBEDOR.Core.Portable.Services
{
    public class DatabaseSecurityService : IDatabaseSecurityService
    {
        private const string DB_ENCRYPTION_KEY = "db_encryption_key";
        private const string DB_SALT_KEY = "db_salt_key";

        /// <summary>
        /// Reads the encryption key from the SecureStorage
        /// </summary>
        /// <returns>The encryption key.</returns>
        public async Task<string> GetEncryptionKey()
        {
            // If SecureStorage fails, the error is rethrown, so a key that could not be read is not
            // taken as no key and replaced.
            string encryptionKey = "";
            try
            {
                encryptionKey = await SecureStorage.GetAsync(DB_ENCRYPTION_KEY);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Unable to access SecureStorage, EncryptionKey could not be read! " + e.Message);
                Crashes.TrackError(e);
                throw;
            }

            return encryptionKey;
        }

        /// <summary>
        /// Generates the encryption key.
        /// </summary>
        /// <returns>A base 64 encoded encryption key</returns>
        public async Task<string> GenerateEncryptionKey()
        {
            // If saving fails, the error is rethrown, so no database is encrypted with a key that
            // the next start will not find.
            string key = GenerateKeyInternal();
            try
            {
                await SecureStorage.SetAsync(DB_ENCRYPTION_KEY, key);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Unable to access SecureStorage, EncryptionKey could not be saved! " + e.Message);
                Crashes.TrackError(e);
                throw;
            }

            return key;
        }

        public async Task<string> GetSaltAsync()
        {
            // As in the encryption-key methods, a storage failure here is rethrown and not
            // hidden.
            string salt = await GetKeyInternal(DB_SALT_KEY);

            // if not exists generate one
            if (string.IsNullOrEmpty(salt))
            {
                salt = await GenerateAndStoreDatabaseKey(DB_SALT_KEY);
            }

            return salt;
        }

        private string GenerateKeyInternal()
        {
            // 32 random bytes from a cryptographic generator become a 44-character Base64 string.
            using (RandomNumberGenerator rng = new RNGCryptoServiceProvider())
            {
                var randBytes = new byte[32];
                rng.GetBytes(randBytes);
                return Convert.ToBase64String(randBytes);
            }
        }

        /// <summary>
        /// Reads a key from the SecureStorage
        /// </summary>
        /// <returns>The database key.</returns>
        /// <param name="dbStorage">Db storage.</param>
        private async Task<string> GetKeyInternal(string dbStorage)
        {
            string dbKey;
            try
            {
                dbKey = await SecureStorage.GetAsync(dbStorage);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Unable to access SecureStorage, EncryptionKey could not be read!" + e.Message);

                // The error is rethrown so that GetSaltAsync does not generate a new salt when
                // reading has failed.
                throw;
            }

            return dbKey;
        }

        /// <summary>
        /// Generates (using <see cref="RNGCryptoServiceProvider"/>) and stores (using <see cref="SecureStorage"/>) a
        /// new database key.
        /// </summary>
        /// <returns>The generated database key.</returns>
        private async Task<string> GenerateAndStoreDatabaseKey(string dbStorage)
        {
            string key = GenerateKeyInternal();
            try
            {
                await SecureStorage.SetAsync(dbStorage, key);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Unable to access SecureStorage, EncryptionKey could not be saved!" + e.Message);

                throw;
            }

            return key;
        }
    }
}
