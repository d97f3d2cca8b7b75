using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing a PHY update request from the peer
    /// </summary>
    public class BleGapEvtPhyUpdateRequest : BleGapEvt
    {
        /// <summary>
        /// Gets the PHYs preferred by the peer
        /// </summary>
        public BleGapPhys PeerPreferredPhys { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtPhyUpdateRequest class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtPhyUpdateRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The peer's preferred PHYs are read as one structure right after the common header.
            PeerPreferredPhys = new BleGapPhys(data, ref offset);
        }

        /// <summary>
        /// Provides detailled information about the current object.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the content of the current object.</returns>
        protected override string GetEventInfo()
        {
            StringBuilder builder = new StringBuilder();

            // The summary always begins with the handle, so the separator check is always true.
            builder.AppendFormat("Connection Handle:{0}", this.ConnectionHandle);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Preferred Phys:{0}", this.PeerPreferredPhys);

            return builder.ToString();
        }
  }
}
