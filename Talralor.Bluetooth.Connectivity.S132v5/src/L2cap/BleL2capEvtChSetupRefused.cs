using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating that the L2CAP channel setup was refused.
    /// </summary>
    public class BleL2capEvtChSetupRefused : BleL2capEvt
    {
        private byte source;
        private BleL2capChStatusCodes status;

        /// <summary>
        /// Source of refusal.
        /// </summary>
        public byte Source
        {
            get
            {
                return source;
            }

            private set
            {
                source = value;
            }
        }

        /// <summary>
        /// Status code from the peer device.
        /// </summary>
        public BleL2capChStatusCodes Status
        {
            get
            {
                return status;
            }

            private set
            {
                status = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">data buffer to read from.</param>
        /// <param name="offset">offset on data buffer where structure to read starts.</param>
        public BleL2capEvtChSetupRefused(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            // After the CID come one source byte and then a little-endian 16-bit status. A status
            // outside the enum is kept as its raw number.
            Source = data[offset];
            offset++;
            Status = (BleL2capChStatusCodes)BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
}
