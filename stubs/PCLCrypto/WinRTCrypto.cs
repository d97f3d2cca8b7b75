// Stand-in for PCLCrypto's WinRT-style API (WinRTCrypto): symmetric keys and encryption, handed on to
// System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        /// <summary>AES in CBC mode without padding (the data must be whole blocks).</summary>
        AesCbc,
    }

    public interface ICryptographicKey
    {
        int KeySize { get; }
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public interface ISymmetricKeyAlgorithmProviderFactory
    {
        ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
    }

    public static class WinRTCrypto
    {
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new AesProviderFactory();

        public static ICryptographicEngine CryptographicEngine { get; } = new AesEngine();

        private class AesProviderFactory : ISymmetricKeyAlgorithmProviderFactory
        {
            public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new AesProvider(algorithm);
        }

        private class AesProvider : ISymmetricKeyAlgorithmProvider
        {
            private readonly SymmetricAlgorithm algorithm;

            public AesProvider(SymmetricAlgorithm algorithm)
            {
                this.algorithm = algorithm;
            }

            public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
            {
                if (keyMaterial == null)
                    throw new ArgumentNullException(nameof(keyMaterial));
                return new AesKey(algorithm, (byte[])keyMaterial.Clone());
            }
        }

        private class AesKey : ICryptographicKey
        {
            public AesKey(SymmetricAlgorithm algorithm, byte[] key)
            {
                Algorithm = algorithm;
                Key = key;
            }

            public SymmetricAlgorithm Algorithm { get; }
            public byte[] Key { get; }
            public int KeySize => Key.Length * 8;
        }

        private class AesEngine : ICryptographicEngine
        {
            public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
            {
                var aesKey = (AesKey)key;
                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey.Key;
                    return aes.EncryptCbc(data, iv ?? new byte[aes.BlockSize / 8], PaddingMode.None);
                }
            }
        }
    }
}
