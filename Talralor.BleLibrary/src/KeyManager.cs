using Talralor.BleLibrary.Security;

namespace Talralor.BleLibrary
{
    /// <summary>
    /// The KeyManager class has static members for employing cryptography within
    /// the library.
    /// </summary>
    public abstract class KeyManager
    {
        /// <summary>
        /// Gets the salt.
        /// </summary>
        /// <value>The salt.</value>
        public static byte[] Salt => CryptographyManager.Instance.GetSalt();

        /// <summary>
        /// Unlock the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        public static void Unlock(byte[] key)
        {
            // The key is passed on as given; no null, empty or length check happens here before it
            // becomes the session key.
            CryptographyManager.Instance.SetSessionKey(key);
        }
    }
}
