namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Security parameters request event.
    /// This event is generated when the peer requests pairing (@ref sd_ble_gap_authenticate).
    /// It must be replied to using @ref sd_ble_gap_sec_params_reply.
    /// </summary>
    public class BleGapEvtSecParamsRequest : BleGapEvt
    {
        /// <summary>
        /// Gets the security parameters desired by peer device.
        /// </summary>
        public BleGapSecParams PeerParameter { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtSecParamsRequest class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtSecParamsRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The whole payload is the peer's requested security parameters. No summary override
            // exists, so only the base output applies.
            PeerParameter = new BleGapSecParams(data, ref offset);
        }
  }
}
