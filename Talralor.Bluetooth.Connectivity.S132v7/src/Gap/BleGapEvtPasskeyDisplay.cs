using System;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event for providing a Passkey to be displayed for the peer to enter, or for confirmation that a passkey
    /// displayed on the peer is correct. If @p match_request is set, then the application must respond with
    /// @ref sd_ble_gap_auth_key_reply, passing either @ref BLE_GAP_AUTH_KEY_TYPE_NONE if the @p passkey doesn't match what is
    /// shown on the peer, or @ref BLE_GAP_AUTH_KEY_TYPE_PASSKEY if it does.
    /// </summary>
    public class BleGapEvtPasskeyDisplay : BleGapEvt
    {
        /// <summary>
        /// 6-byte passkey in ASCII ('0'-'9' digits only).
        /// </summary>
        public byte[] Passkey 
        { 
            get;
            private set;
        }

        /// <summary>
        /// If `true` the the application must respond with `sd_ble_gap_auth_key_reply`, to indicate if the `passkey` matches or not.
        /// </summary>
        public bool MatchRequest
        {
            get;
            private set;
        }
        

        /// <summary>
        /// Initializes a new instance of the BleGapEvtPasskeyDisplay class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtPasskeyDisplay(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The passkey has a fixed length of 6 bytes and is copied out so the property does not
            // alias the raw buffer. Data shorter than offset plus 7 makes the reads throw.
            Passkey = new byte[6];
            Array.Copy(data, offset, Passkey, 0, 6);
            offset += 6;

            // Only bit 0 of the byte after the passkey counts as the match request flag.
            MatchRequest = ((data[offset] & 1) != 0);
        }

        /// <summary>
        /// Provides detailled information about the current object.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the content of the current object.</returns>
        protected override string GetEventInfo()
        {
            StringBuilder builder = new StringBuilder();

            // The bytes are decoded as ASCII to print the digits. Non-ASCII bytes show as '?'.
            builder.AppendFormat("Passkey:{0}", Encoding.ASCII.GetString(Passkey));
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("MatchRequest:{0}", MatchRequest);

            return builder.ToString();
        }
  }
}
