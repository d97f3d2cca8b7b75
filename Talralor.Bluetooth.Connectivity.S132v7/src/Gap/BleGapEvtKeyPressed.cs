namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// LE Secure Connections keypress notification event.
    /// </summary>
    public class BleGapEvtKeyPressed : BleGapEvt
    {
        /// <summary>
        /// Keypress notification type.
        /// </summary>
        public BleGapKeypressNotificationType KeypressNotification { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtKeyPressed class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtKeyPressed(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // This reads one byte without advancing the offset. No summary override exists, so
            // only the base output applies.
            KeypressNotification = (BleGapKeypressNotificationType)data[offset];
        }
  }
}
