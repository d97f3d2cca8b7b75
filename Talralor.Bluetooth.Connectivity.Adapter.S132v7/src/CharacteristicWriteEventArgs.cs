namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    using Talralor.Bluetooth.Core.Gatt;

    /// <summary>
    /// CharacteristicWriteEventArgs
    /// </summary>
    internal sealed class CharacteristicWriteEventArgs : System.EventArgs
    {
        /// <summary>
        /// The write type
        /// </summary>
        private readonly WriteType writeType;

        /// <summary>
        /// The data
        /// </summary>
        private readonly byte[] data;

        /// <summary>
        /// Gets the type of the write.
        /// </summary>
        /// <value>
        /// The type of the write.
        /// </value>
        public WriteType WriteType
        {
            get
            {
                return this.writeType;
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data
        {
            get
            {
                return this.data;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacteristicWriteEventArgs" /> class.
        /// </summary>
        /// <param name="writeType">Type of the write.</param>
        /// <param name="data">The data.</param>
        internal CharacteristicWriteEventArgs(WriteType writeType, byte[] data)
        {
            // Holds the array passed in without copying it, so Data is the same array that
            // GattsCharacteristicValue.Value now refers to.
            this.writeType = writeType;
            this.data = data;
        }
    }
}
