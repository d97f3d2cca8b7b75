using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing a data length update request from the peer
    /// </summary>
    public class BleGapEvtDataLengthUpdateRequest : BleGapEvt
    {
        /// <summary>
        /// Gets the data length parameters requested by the peer
        /// </summary>
        public BleGapDataLengthParams PeerParams { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtDataLengthUpdateRequest class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtDataLengthUpdateRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // These are the parameters the peer asked for, not the ones in effect. The layout
            // matches the update event.
            PeerParams = new BleGapDataLengthParams(data, ref offset);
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

            builder.AppendFormat("Data Length Parameter:{0}", this.PeerParams);

            return builder.ToString();
        }
  }
}
