namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using System;
    using Talralor.Bluetooth.Connectivity.Transport;

    internal class EnhancedDataBlock : DataBlock
    {
        /// <summary>
        /// Gets or sets the <see cref="BleCommandId"/>.
        /// </summary>
        /// <value>The command id</value>
        public BleCommandId CommandId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnhancedDataBlock" /> class.
        /// </summary>
        /// <param name="commandId">The command id.</param>
        public EnhancedDataBlock(BleCommandId commandId)
        {
            CommandId = commandId;
        }

        /// <summary>
        /// Transmits the data block.
        /// </summary>
        /// <param name="transport">The transport.</param>
        public void TransmitDataBlock(ITransport transport)
        {
            // The frame is two header bytes, 0 and then the command id, followed by the payload; a
            // three-byte payload becomes a five-byte frame.
            var blockData = ToArray();
            var transmitData = new byte[blockData.Length + 2];
            transmitData[0] = 0;
            // The cast keeps only the low byte, so command ids must fit in one byte.
            transmitData[1] = (byte)CommandId;
            Array.Copy(blockData, 0, transmitData, 2, blockData.Length);
            transport.TransmitFrame(new Frame(default(FrameType), transmitData));
        }
    }
}
