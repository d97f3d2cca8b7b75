using System;
using System.Linq;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// LE Secure Connections DHKey Request event, sent when the Peer requests that a DHKey be calculated from the encryption
    /// context the stack has stored. It is mandatory that the application reacts to this event by replying with
    /// sd_ble_gap_lesc_dhkey_reply. The time the application has to reception of the event to reply is limited by @ref BLE_GAP_SMP_TIMEOUT.
    /// </summary>
    public class BleGapEvtLescDhKeyRequest : BleGapEvt
    {
        /// <summary>
        /// P-256 public key of peer device.
        /// </summary>
        public BleGapLescP256Pk PublicKeyPeer { get; private set; }

        /// <summary>
        /// Set to 1 if OOB data is to be used. In this case, the application must reply with the correct @p oobd_req for this connection
        /// </summary>
        public bool OobDataRequired { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtLescDhKeyRequest class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtLescDhKeyRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // A presence byte for the peer key must equal 1. Any other value aborts construction
            // with an exception, because nothing else in the event can be read without the key.
            byte publicKeyAvailable = data[offset++];
            if (publicKeyAvailable != 1)
            {
                throw new Exception("Unexpected data in BleGapEvtLescDhKeyRequest");
            }

            PublicKeyPeer = new BleGapLescP256Pk(data, ref offset);
            // Only bit 0 of the last byte is used as the OOB flag. Other bits are ignored.
            OobDataRequired = ((data[offset] & 1) != 0);
        }
  }
}
