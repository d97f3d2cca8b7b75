namespace Talralor.BleLibrary.Hci
{
    /// <summary>
    /// Used to manage the license of the assembly. The HCI back end runs on the HCI stack (019),
    /// so its licence is that stack's: every key is handed on to 019's KeyManager.
    /// </summary>
    public abstract class KeyManager
    {
        /// <summary>
        /// Unlock with key. Check license status.
        /// </summary>
        /// <param name="key">License key</param>
        public static void Unlock(byte[] key)
        {
            Talralor.Bluetooth.Hci.KeyManager.Unlock(key);
        }

        /// <summary>
        /// Unlock with key. Check license status.
        /// </summary>
        /// <param name="key">License key as a hexadecimal string.</param>
        public static void Unlock(string key)
        {
            Talralor.Bluetooth.Hci.KeyManager.Unlock(key);
        }
    }
}
