using System;

namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Class for the response of the data block.
    /// </summary>
    internal class EnhancedDataBlockResponse
    {

        /// <summary>
        /// Gets or sets the <see cref="BleCommandId"/>.
        /// </summary>
        /// <value>The command id.</value>
        public BleCommandId CommandId { get; private set; }

        /// <summary>
        /// Gets or sets the response data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnhancedDataBlockResponse" /> class.
        /// </summary>
        /// <param name="commandId">The command id.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        public EnhancedDataBlockResponse(BleCommandId commandId, byte[] data, int offset, int length)
        {
            CommandId = commandId;
            // Copies the slice so the response does not depend on the source buffer staying the
            // same; offset + length must lie within data, or Array.Copy throws.
            Data = new byte[length];
            Array.Copy(data, offset, Data, 0, length);
        }
    }
}
