/*
 * Runs OBStorageService and OBDatabaseService against the Android SQLite connection service, with
 * a fixed key and salt from FixedKeySecurityService. xUnit calls InitializeAsync before each test,
 * which creates and initializes storage on a freshly named database, and DisposeAsync after it,
 * which deletes that database. Tests therefore share no rows or blobs. The last test uses the real
 * DatabaseSecurityService and injects SecureStorage failures through NextError.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Droid.Services;
using SQLite;
using Xamarin.Essentials;
using Xunit;
using Environment = System.Environment;

namespace Tests.Storage
{
    [Collection("Database")]
    public class StorageTests : IAsyncLifetime
    {
        /// <summary>
        /// Id is the primary key, so a second write with the same Id replaces the row.
        /// </summary>
        public class Item
        {
            [PrimaryKey]
            public int Id { get; set; }

            public string Name { get; set; }
        }

        private class FixedKeySecurityService : IDatabaseSecurityService
        {
            public Task<string> GetEncryptionKey() => Task.FromResult("key");
            public Task<string> GenerateEncryptionKey() => Task.FromResult("key");
            public Task<string> GetSaltAsync() => Task.FromResult("salt");
        }

        private readonly OBDatabaseService database = new OBDatabaseService(new DatabaseConnectionService_Droid(new FixedKeySecurityService()));
        private OBStorageService storage;

        public async Task InitializeAsync()
        {
            // The GUID in N format gives 32 hex digits, so each test gets its own database name.
            storage = new OBStorageService(database) { DatabaseName = "test_" + Guid.NewGuid().ToString("N") };
            await storage.Initialize();
        }

        /// <summary>
        /// Reads storage, so it depends on InitializeAsync having assigned it.
        /// </summary>
        public async Task DisposeAsync() => await database.DeleteDatabaseAsync(storage.DatabaseName);

        [Fact]
        public async Task Entities_AreWrittenUpdatedReadAndDeleted()
        {
            // An empty table reads as null, not as an empty sequence.
            Assert.Null(await storage.ReadAllFromDatabaseAsync<Item>());

            await storage.WriteToDatabaseAsync(new Item { Id = 1, Name = "a" });
            // Writing Id 1 again overwrites "a" with "b", so two rows remain after the third
            // write.
            await storage.WriteToDatabaseAsync(new Item { Id = 1, Name = "b" });
            await storage.WriteToDatabaseAsync(new Item { Id = 2, Name = "c" });

            Assert.Equal("b", (await storage.ReadFromDatabaseAsync<Item>(i => i.Id == 1)).Name);
            Assert.Equal(2, (await storage.ReadAllFromDatabaseAsync<Item>()).Count());
            // Delete returns true only when a row was removed; the second delete of Id 1 finds
            // none.
            Assert.True(await storage.DeleteFromDatabaseAsync(new Item { Id = 1 }));
            Assert.False(await storage.DeleteFromDatabaseAsync(new Item { Id = 1 }));
            Assert.False(await storage.DatabaseContainsAsync<Item>(i => i.Id == 1));
        }

        [Fact]
        public async Task Blobs_AreStoredAndSessionBlobsClearedOnLogout()
        {
            await storage.WriteToBlobstorageAsync("text", "plain");
            // Only blobs written with hasSessionLifetime are removed by ClearSessionCacheAsync,
            // which also runs the registered cleanup tasks.
            await storage.WriteToBlobstorageAsync("numbers", new[] { 1, 2 }, hasSessionLifetime: true);
            var cleanedUp = false;
            storage.AddCleanupTask(() => { cleanedUp = true; return Task.CompletedTask; });

            Assert.Equal("plain", await storage.ReadFromBlobstorageAsync<string>("text"));
            Assert.Equal(new[] { 1, 2 }, await storage.ReadFromBlobstorageAsync<int[]>("numbers"));

            await storage.ClearSessionCacheAsync();

            Assert.True(cleanedUp);
            Assert.True(await storage.BlobstorageContainsKeyAsync("text"));
            Assert.False(await storage.BlobstorageContainsKeyAsync("numbers"));
            Assert.True(await storage.DeleteFromBlobstorageAsync("text"));
            Assert.False(await storage.DeleteFromBlobstorageAsync("text"));
        }

        [Fact]
        public async Task ClearSessionCache_OnTheUiThreadAwaitsCleanupsThatContinueThere()
        {
            // A HandlerThread stands in for the UI thread. The cleanup yields once before setting
            // its flag, so the test passes only if ClearSessionCacheAsync awaits the cleanup to
            // completion.
            var ui = new HandlerThread("ui");
            ui.Start();
            var cleanedUp = false;
            storage.AddCleanupTask(async () => { await Task.Yield(); cleanedUp = true; });
            // Carries the clearing task out of the posted callback. Unwrap then waits on that
            // inner task, bounded at 5 seconds, so a stalled clear fails with a timeout.
            var clearing = new TaskCompletionSource<Task>();

            new Handler(ui.Looper).Post(() => clearing.SetResult(storage.ClearSessionCacheAsync()));
            await clearing.Task.Unwrap().WaitAsync(TimeSpan.FromSeconds(5));
            ui.QuitSafely();

            Assert.True(cleanedUp);
        }

        [Fact]
        public async Task DropTable_ReportsSuccessAfterRowsWereWritten()
        {
            await storage.WriteToDatabaseAsync(new Item { Id = 1, Name = "a" });

            // Dropping a table that had rows reports true; later reads find no rows and return
            // null.
            Assert.True(await database.DropTableAsync<Item>());
            Assert.Null(await storage.ReadAllFromDatabaseAsync<Item>());
        }

        [Fact]
        public async Task RecreateDatabase_StartsEmpty()
        {
            await storage.WriteToDatabaseAsync(new Item { Id = 1, Name = "a" });

            // Recreating drops the written row, so the read afterwards returns null.
            await storage.RecreateDatabaseAsync();

            Assert.Null(await storage.ReadAllFromDatabaseAsync<Item>());
        }

        [Fact]
        public async Task EncryptionKey_SecureStorageErrors_NeitherOpenWithAnUnsavedKeyNorReplaceTheStoredOne()
        {
            // SecureStorage's file lies in the Documents folder of a HOME of the test's own.
            var home = Environment.GetEnvironmentVariable("HOME");
            // HOME points at a fresh temp folder with a Documents subfolder; the finally block
            // restores HOME and deletes the folder.
            var testHome = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(testHome, "Documents"));
            Environment.SetEnvironmentVariable("HOME", testHome);
            try
            {
                var security = new DatabaseSecurityService();
                // NextError makes the next SecureStorage call fail with that exception. The first
                // GenerateEncryptionKey must pass it on, and the retry then succeeds.
                SecureStorage.NextError = new IOException("keystore busy");
                await Assert.ThrowsAsync<IOException>(() => security.GenerateEncryptionKey());
                var key = await security.GenerateEncryptionKey();

                SecureStorage.NextError = new IOException("keystore busy");
                // A failure while the connection service fetches the key must surface as the
                // IOException, and the stored key must still be the one generated before.
                await Assert.ThrowsAsync<IOException>(() => new DatabaseConnectionService_Droid(security).GetConnectionAsync(storage.DatabaseName));
                Assert.Equal(key, await security.GetEncryptionKey());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(testHome, true);
            }
        }
    }
}
