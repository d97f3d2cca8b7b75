using Talralor.Bluetooth.Connectivity.S132v5.L2cap;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating that the L2CAP channel has been released.
    /// </summary>
    public class BleL2capEvtChReleased : BleL2capEvt
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">data buffer to read from.</param>
        /// <param name="offset">offset on data buffer where structure to read starts.</param>
        public BleL2capEvtChReleased(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
        }
    }
}
