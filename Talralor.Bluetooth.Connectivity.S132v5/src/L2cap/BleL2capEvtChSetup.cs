using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using System.Linq;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating that the L2CAP channel has been set up successfully.
    /// </summary>
    public class BleL2capEvtChSetup : BleL2capEvt
    {
        private BleL2capChTxParams txParams;

        /// <summary>
        /// TX parameters of this L2CAP channel.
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
        public BleL2capEvtChSetup(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            // The TX block starts right after the local CID. Offset is a by-value parameter here,
            // so the caller's offset is unchanged.
            TxParams = new BleL2capChTxParams(data, ref offset);
        }
    }
}
