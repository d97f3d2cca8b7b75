using Talralor.Bluetooth.Connectivity.S132v5.L2cap;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating that the number of credits available for this L2CAP channel incremented.
    /// </summary>
    public class BleL2capEvtChCredit : BleL2capEvt
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">data buffer to read from.</param>
        /// <param name="offset">offset on data buffer where structure to read starts.</param>
        public BleL2capEvtChCredit(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
        }
    }
}
