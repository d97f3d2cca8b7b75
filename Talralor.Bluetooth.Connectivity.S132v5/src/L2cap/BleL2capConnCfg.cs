using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// L2CAP channel connection configuration.
    /// </summary>
    public class BleL2capConnCfg : BleConnCfg
    {
        /// <summary>
        /// RX MPS in bytes.
        /// </summary>
        public ushort RxMps;

        /// <summary>
        /// TX MPS in bytes.
        /// </summary>
        public ushort TxMps;

        /// <summary>
        /// Number of buffers available for incoming L2CAP packets.
        /// </summary>
        public byte RxQueueSize;

        /// <summary>
        /// Number of buffers available for packet retransmission.
        /// </summary>
        public byte TxQueueSize;

        /// <summary>
        ///  Number of application L2CAP channels.
        /// </summary>
        public byte ChCount;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connCfgTag">Connection Configuration Tag.</param>
        public BleL2capConnCfg(byte connCfgTag)
            : base(connCfgTag)
        {
            // The defaults give one application channel, one buffer in each direction and a
            // 23-byte MPS both ways.
            RxMps = 23;
            TxMps = 23;
            RxQueueSize = 1;
            TxQueueSize = 1;
            ChCount = 1;
        }

        /// <inheritdoc/>
        public override DataBlock Encode()
        {
            // The field order and widths must match the C structure: the tag, then two ushort MPS
            // values, then three single-byte counts.
            return new DataBlock()
            {
                ConnCfgTag,
                RxMps,
                TxMps,
                RxQueueSize,
                TxQueueSize,
                ChCount
            };
        }
    }
}
