namespace Talralor.BleLibrary.Nordic.S132v7
{
    /// <summary>
    /// Used to manage the license of the assembly. This back end runs on the S132v7 softdevice
    /// driver (015), so its licence is that driver's: every key is handed on to 015's KeyManager.
    /// </summary>
    public abstract class KeyManager
    {
        /// <param name="key">License key</param>
        public static void Unlock(byte[] key)
        {
            Talralor.Bluetooth.Connectivity.S132v7.KeyManager.Unlock(key);
        }

        /// <param name="key">License key as string</param>
        public static void Unlock(string key)
        {
            Talralor.Bluetooth.Connectivity.S132v7.KeyManager.Unlock(key);
        }
    }
}
