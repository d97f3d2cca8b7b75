namespace Talralor.BleLibrary.Security
{
    /// <summary>
    /// Holds the session key that KeyManager unlocks. The key check of this product line is not
    /// part of this source and no other licence code of the BLE library exists to answer through,
    /// so no key can be verified: every request is refused with a <see cref="KeyExpiredException"/>
    /// and no session key is ever set.
    /// </summary>
    internal sealed class CryptographyManager
    {
        private const string RefusedMessage = "The session key has not been set: no key check is available to verify it.";

        /// <summary>
        /// Gets the one instance.
        /// </summary>
        public static CryptographyManager Instance { get; } = new CryptographyManager();

        private CryptographyManager()
        {
        }

        /// <summary>
        /// Refuses: without a key check there is no salt to hand out.
        /// </summary>
        public byte[] GetSalt()
        {
            throw new KeyExpiredException(RefusedMessage);
        }

        /// <summary>
        /// Refuses the key: it cannot be verified, so it never becomes the session key.
        /// </summary>
        public void SetSessionKey(byte[] key)
        {
            throw new KeyExpiredException(RefusedMessage);
        }
    }
}
