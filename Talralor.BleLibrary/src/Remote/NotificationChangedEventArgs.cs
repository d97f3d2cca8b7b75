using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Stores the information about the changed notification state
    /// </summary>
    public class NotificationChangedEventArgs : CharacteristicEventArgs
    {
        /// <summary>
        /// Creates a new instance with the specified Result
        /// </summary>
        /// <param name="result"></param>
        /// <param name="characteristic"></param>
        public NotificationChangedEventArgs(ICharacteristic characteristic, BleResult result) : base(characteristic)
        {
            // Only the result is kept here. Unlike the read and write arguments, no data
            // accompanies a change of notification state.
            Result = result;
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public BleResult Result { get; private set; }
    }
}
