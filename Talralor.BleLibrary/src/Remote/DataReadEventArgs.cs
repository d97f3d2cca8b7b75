using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Class that holds data received after the call to Read a Characteristic
    /// of a service
    /// </summary>
    public class DataReadEventArgs : CharacteristicEventArgs
    {
        /// <summary>
        /// Create a new parameter collection class for the read notification
        /// </summary>
        /// <param name="characteristic">Characteristic read.</param>
        /// <param name="result"></param>
        /// <param name="data">Data.</param>
        public DataReadEventArgs(ICharacteristic characteristic, BleResult result, byte[] data) : base(characteristic)
        {
            // Result and Data travel together, so check Result before relying on Data.
            Result = result;
            // The array is kept by reference, not copied, so later changes to the caller's array
            // show through this property.
            Data = data;
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public BleResult Result { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; private set; }
    }
}
