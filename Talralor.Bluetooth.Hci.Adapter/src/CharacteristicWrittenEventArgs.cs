using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Hci.Adapter
{
    /// <summary>
    /// This class is used to pass event data to the Written event.
    /// </summary>
    internal sealed class CharacteristicWrittenEventArgs
    {
        /// <summary>
        /// Represents the WriteType of the write.
        /// </summary>
        private readonly WriteType writeType;

        /// <summary>
        /// Represents the value for Att Value.
        /// </summary>
        private readonly byte[] value;

        /// <summary>
        /// A reference to WriteType of the write.
        /// </summary>
        public WriteType WriteType
        {
            get
            {
                return writeType;
            }
        }

        /// <summary>
        /// A reference to the value for Att Value.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// This constructor will create a new Written event with data.
        /// </summary>
        /// <param name="writeType">A Write Type of the write.</param>
        /// <param name="value">An Att Value of the write.</param>
        internal CharacteristicWrittenEventArgs(WriteType writeType, byte[] value)
        {
            // Payload is the same array the characteristic now holds, not a copy.
            this.writeType = writeType;
            this.value = value;
        }
    }
}
