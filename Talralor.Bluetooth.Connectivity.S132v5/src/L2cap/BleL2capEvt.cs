using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Represents the parameters of a L2CAP event.
    /// </summary>
    public class BleL2capEvt : BleConnEvt
    {
        /// <summary>
        /// Local CID for this L2CAP channel.
        /// </summary>
        public ushort LocalCid { get; private set; }

        /// <summary>
        /// Constructor to read a BLE event.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">the data buffer from which to decode this event.</param>
        /// <param name="offset">the offset in the data buffer where this event starts.</param>
        public BleL2capEvt(BleEventId eventId, byte[] data, ref int offset)
            : base(eventId, data, ref offset)
        {
            // The local CID follows directly after the fields the base constructor consumed. The
            // offset advances by 2 so that subclasses continue reading after it.
            LocalCid = BufferAccess.ReadUInt16LittleEndian(data, offset);

            offset += 2;
        }
    }
}
