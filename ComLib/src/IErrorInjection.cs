namespace ComLib
{
    /// <summary>
    /// Enables error injection into a BleProduct
    /// </summary>
    public interface IErrorInjection
    {
        /// <summary>
        /// Inject(replace) error with byte array.
        /// </summary>
        /// <param name="data">Error data.</param>
        void InjectError(byte[] data);
    }
}
