using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event for requesting security information in a local LE Legacy pairing event.
    /// This event will only be triggered in Peripheral role, and if no valid encryption information is available for the
    /// peer (either for central or peripheral role). The event message will contain information about what kind of
    /// information that is requested. If the local node contains the requested information, the call sd_ble_gap_sec_info_reply
    /// should be made, supplying the information requested (@p enc_info, @p id_info or @p sign_info needs to be set).If no local
    /// information is available, the call needs to be made with all information flags cleared. If requested, the application
    /// needs to reply with the identity resolving key of the peer.
    /// In some cases the application may want to request the peer security information from the database, in which case
    /// the call must be made with all information flags cleared, and later (if information was found) followed by a call
    /// to sd_ble_gap_encrypt.
    /// The time the application has to reception of the event to reply is limited by @ref BLE_GAP_SMP_TIMEOUT.
    /// </summary>
    public class BleGapEvtSecInfoRequest : BleGapEvt
    {
        /// <summary>
        /// Gets the peer device's address information.
        /// </summary>
        public BleGapAddress PeerAddress { get; private set; }

        /// <summary>
        /// Gets the master identifier that was distributed by the peer.
        /// </summary>
        public BleGapMasterId MasterId { get; private set; }

        /// <summary>
        /// Indicates whether peer has requested BLE_GAP_TK_ENC_INFO distribution.
        /// </summary>
        public bool EncInfo { get; set; }

        /// <summary>
        /// Indicates whether peer has requested BLE_GAP_TK_ID_INFO distribution.
        /// </summary>
        public bool IdInfo { get; set; }

        /// <summary>
        /// Indicates whether peer has requested BLE_GAP_TK_SIGN_INFO distribution.
        /// </summary>
        public bool SignInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtSecInfoRequest class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtSecInfoRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The address and master ID are read in sequence through the shared offset before the
            // flag byte.
            PeerAddress = new BleGapAddress(data, ref offset);
            MasterId = new BleGapMasterId(data, ref offset);
            // Three flags share one byte: bit 0 is encryption, bit 1 identity and bit 2 signing.
            // For example, 0x05 sets EncInfo and SignInfo.
            EncInfo = ((data[offset] & 1) != 0);
            IdInfo = ((data[offset] & 2) != 0);
            SignInfo = ((data[offset] & 4) != 0);
        }

        /// <summary>
        /// Provides detailled information about the current object.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the content of the current object.</returns>
        protected override string GetEventInfo()
        {
            StringBuilder builder = new StringBuilder();

            // The summary always begins with the handle, so the separator check is always true.
            // MasterId is not included in the summary.
            builder.AppendFormat("Connection Handle:{0}", this.ConnectionHandle);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Peer:{0}", this.PeerAddress);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Encryption Information:{0}", EncInfo);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Identity Information:{0}", IdInfo);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Sign Information:{0}", SignInfo);

            return builder.ToString();
        }
  }
}
