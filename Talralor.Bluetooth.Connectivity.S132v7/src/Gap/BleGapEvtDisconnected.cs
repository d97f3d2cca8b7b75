using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing result of a disconnection
    /// </summary>
    public class BleGapEvtDisconnected : BleGapEvt
    {
        /// <summary>
        /// Gets HCI error code
        /// </summary>
        public HciErrorCode Reason { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtDisconnected class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtDisconnected(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The single reason byte is cast straight to the enum. An undefined code stays as a
            // numeric value rather than throwing.
            this.Reason = (HciErrorCode)data[offset++];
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

            builder.AppendFormat("Reason:{0}", this.Reason);

            return builder.ToString();
        }
  }
}
