namespace Talralor.BleLibrary.BlueGiga
{
    /// <summary>
    /// Static entry point for unlocking; all calls go to the one shared validator.
    /// </summary>
    public abstract class KeyManager
    {
        /// <summary>
        /// Unlocks this back end.
        /// </summary>
        /// <param name="key">License key as string</param>
        public static void Unlock(string key)
        {
            KeyValidatorProvider.GetValidator().UnlockFromText(key);
        }
    }
}
