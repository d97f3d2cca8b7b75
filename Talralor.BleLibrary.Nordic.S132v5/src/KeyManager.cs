using Talralor.Bluetooth.Connectivity.S132v5;

namespace Talralor.BleLibrary.Nordic.S132v5
{
    /// <summary>
    /// Used to manage the license of the assembly: every key is handed on to the S132v5 data
    /// model's key verification (014).
    /// </summary>
    public abstract class KeyManager
    {
        /// <param name="key">License key</param>
        public static void Unlock(byte[] key)
        {
            LicenseValidator.GetInstance().KeyVerification.initForKey(key);
        }

        /// <param name="key">License key as a hexadecimal string</param>
        public static void Unlock(string key)
        {
            LicenseValidator.GetInstance().KeyVerification.initForKey(key);
        }
    }
}
