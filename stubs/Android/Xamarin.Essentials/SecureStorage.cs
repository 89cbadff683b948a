// Stand-in for Xamarin.Essentials' SecureStorage on Android: keys and values kept in a file under the app's data folder; a test can make the next read or write fail, as the Android keystore may.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Stores small values by key; they live in one file in the app's private data folder
    /// (Environment.SpecialFolder.Personal), one key and Base64 value a line.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// An error the next GetAsync or SetAsync fails with, once; set by tests.
        /// </summary>
        public static Exception NextError { get; set; }

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "xamarin.essentials.securestorage");

        /// <summary>
        /// The value stored under the key, or null when there is none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (TakeNextError() is Exception error)
                return Task.FromException<string>(error);
            lock (fileLock)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (TakeNextError() is Exception error)
                return Task.FromException(error);
            lock (fileLock)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (fileLock)
            {
                var values = Read();
                if (!values.Remove(key))
                    return false;
                Write(values);
                return true;
            }
        }

        public static void RemoveAll()
        {
            lock (fileLock)
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
        }

        private static Exception TakeNextError()
        {
            var error = NextError;
            NextError = null;
            return error;
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FilePath))
                return values;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var separator = line.IndexOf(' ');
                if (separator > 0)
                    values[Decode(line.Substring(0, separator))] = Decode(line.Substring(separator + 1));
            }
            return values;
        }

        private static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, values.Select(v => Encode(v.Key) + " " + Encode(v.Value)));
        }

        private static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
