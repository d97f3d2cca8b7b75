namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Event arguments for an encryption event.
    /// </summary>
    public class EncryptedEventArgs
    {
        /// <summary>
        /// This class does not derive from EventArgs, unlike the other event argument types here.
        /// </summary>
        private BleResult _result;

        /// <summary>
        /// Get the encryption result.
        /// </summary>
        public BleResult Result
        {
            get { return _result; }
            private set { _result = value; }
        }

        /// <summary>
        /// Create an encrypted event arguments instance.
        /// </summary>
        /// <param name="result">The encryption result.</param>
        public EncryptedEventArgs(BleResult result)
        {
            Result = result;
        }
    }
}
