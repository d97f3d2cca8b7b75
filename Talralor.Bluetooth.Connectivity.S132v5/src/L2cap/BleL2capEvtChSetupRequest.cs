using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.DotNETLibrary.Utility;
using System.Linq;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating a remote L2CAP channel connection request.
    /// </summary>
    public class BleL2capEvtChSetupRequest : BleL2capEvt
    {
        private ushort lePsm;
        private BleL2capChTxParams txParams;

        /// <summary>
        /// Local LE Protocol/Service Multiplexer.
        /// </summary>
        public ushort LePsm
        {
            get
            {
                return lePsm;
            }

            private set
            {
                lePsm = value;
            }
        }

        /// <summary>
        /// TX Params of this L2CAP channel.
        /// </summary>
        public BleL2capChTxParams TxParams
        {
            get
            {
                return txParams;
            }

            private set
            {
                txParams = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">data buffer to read from.</param>
        /// <param name="offset">offset on data buffer where structure to read starts.</param>
        public BleL2capEvtChSetupRequest(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            // The PSM comes before the TX parameter block, so it must be read first. Advancing by
            // 2 puts the offset at the start of the 8-byte TX block.
            LePsm = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            TxParams = new BleL2capChTxParams(data, ref offset);
        }
    }
}
