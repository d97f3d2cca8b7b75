namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using Talralor.DotNETLibrary.Utility;


    /// <summary>
    /// Ble event class for all <see cref="BleEventId"/> which match this format
    /// </summary>
    public class BleConnEvt : BleEvent
    {
        private ushort m_connectionHandle;

        /// <summary>
        /// Gets or sets the <see cref="m_connectionHandle"/>.
        /// </summary>
        /// <value>The connection handle.</value>
        public ushort ConnectionHandle
        {
            get { return m_connectionHandle; }
            private set { m_connectionHandle = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleConnEvt" /> class.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        public BleConnEvt(BleEventId eventId, byte[] data, ref int offset)
            : base(eventId)
        {

            // Reads two bytes little-endian, so data must hold at least offset + 2 bytes; bytes
            // 0x34 0x12 give handle 0x1234.
            ConnectionHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            // Advances the caller's offset past the handle so the caller can keep parsing what
            // follows.
            offset = offset + 2;
        }
    }
}
