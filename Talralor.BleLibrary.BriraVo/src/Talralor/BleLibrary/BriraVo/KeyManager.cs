namespace Talralor.BleLibrary.BriraVo
{
    /// <summary>
    /// Used to manage the license of the assembly. The BriraVo line has no licence code in this
    /// source to check a key against, so no key can be verified: every key is refused with a
    /// <see cref="KeyExpiredException"/>.
    /// </summary>
    public abstract class KeyManager
    {
        /// <summary>
        /// Unlock with key. Check license status.
        /// </summary>
        /// <param name="key">License key</param>
        /// <exception cref="KeyExpiredException">The key cannot be verified.</exception>
        public static void Unlock(string key)
        {
            throw new KeyExpiredException("The key has not been accepted: no key check of the BriraVo library is available to verify it.");
        }
    }
}
