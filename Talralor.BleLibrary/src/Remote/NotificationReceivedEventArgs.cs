using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Stores the data that describes an incoming notification. 
    /// </summary>
    public class NotificationReceivedEventArgs : CharacteristicEventArgs
    {
        /// <summary>
        /// Creates a new object of this type with the speciifed contents
        /// </summary>
        /// <param name="data"></param>
        /// <param name="characteristic"></param>
        public NotificationReceivedEventArgs(ICharacteristic characteristic, byte[] data) : base(characteristic)
        {
            // No result is carried. The array is kept by reference, not copied, so later changes
            // to it show through this property.
            Data = data;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; private set; }
    }
}
