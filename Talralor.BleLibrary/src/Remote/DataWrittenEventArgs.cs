using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Class that holds data received after the call to Write a Characteristic
    /// of a service
    /// </summary>
    public class DataWrittenEventArgs : CharacteristicEventArgs
    {
        /// <summary>
        /// Create a new parameter collection class for the write notification
        /// </summary>
        /// <param name="characteristic">The characteristic for which we are Writing data</param>
        /// <param name="result"></param>
        /// <param name="data">Data.</param>
        public DataWrittenEventArgs(ICharacteristic characteristic, BleResult result, byte[] data) : base(characteristic)
        {
            // Result reports the outcome of the write, so check it before treating Data as
            // written.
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
