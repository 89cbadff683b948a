// Stand-in for the PCLCrypto package (not served here): the members the security library's EncryptionService calls,
// handing on to System.Security.Cryptography.
using System;
using System.Text;

namespace PCLCrypto
{
    /// <summary>
    /// The hash algorithms a provider can be opened for.
    /// </summary>
    public enum HashAlgorithm
    {
        Md5
    }

    /// <summary>
    /// A hash algorithm opened by <see cref="IHashAlgorithmProviderFactory.OpenAlgorithm"/>.
    /// </summary>
    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public interface ICryptographicBuffer
    {
        string EncodeToHexString(byte[] buffer);
    }

    /// <summary>
    /// Entry point of the WinRT-style crypto API.
    /// </summary>
    public static class WinRTCrypto
    {
        public static IHashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();

        public static ICryptographicBuffer CryptographicBuffer { get; } = new HexBuffer();

        private sealed class HashAlgorithmProviderFactory : IHashAlgorithmProviderFactory
        {
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new Md5Provider();
        }

        private sealed class Md5Provider : IHashAlgorithmProvider
        {
            public byte[] HashData(byte[] data)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return md5.ComputeHash(data);
            }
        }

        private sealed class HexBuffer : ICryptographicBuffer
        {
            /// <summary>Lower-case hex, as WinRT's CryptographicBuffer writes it.</summary>
            public string EncodeToHexString(byte[] buffer)
            {
                var sb = new StringBuilder(buffer.Length * 2);
                foreach (var b in buffer) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
