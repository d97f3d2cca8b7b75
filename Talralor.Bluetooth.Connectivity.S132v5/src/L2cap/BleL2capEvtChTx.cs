using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using System.Linq;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating that a transmit buffer is released and available to the user.
    /// </summary>
    public class BleL2capEvtChTx : BleL2capEvt
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">data buffer to read from.</param>
        /// <param name="offset">offset on data buffer where structure to read starts.</param>
        public BleL2capEvtChTx(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
        }
    }
}
