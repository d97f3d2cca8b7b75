using System;
using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Used for event handlers related to characteristic events
    /// </summary>
    public class CharacteristicEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new parameter collection class for a characteristic notification
        /// </summary>
        /// <param name="characteristic">The characteristic concerned</param>
        protected CharacteristicEventArgs(ICharacteristic characteristic)
        {
            // The constructor is protected, so this type is only built through its subclasses. The
            // characteristic is stored as given, including null.
            Characteristic = characteristic;
        }

        /// <summary>
        /// Gets the characteristic.
        /// </summary>
        /// <value>The characteristic.</value>
        public ICharacteristic Characteristic { get; private set; }
    }
}
