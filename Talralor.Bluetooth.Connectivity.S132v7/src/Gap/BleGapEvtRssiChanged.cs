using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing a changed connection RSSI
    /// </summary>
    public class BleGapEvtRssiChanged : BleGapEvt
    {
        /// <summary>
        /// Gets connection RSSI
        /// </summary>
        public sbyte Rssi { get; private set; }

        /// <summary>
        /// Gets the connection channel
        /// </summary>
        public byte ChIndex { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtRssiChanged class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtRssiChanged(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The byte is reinterpreted as signed, so 0xC4 reads as -60 rather than 196.
            Rssi = (sbyte)data[offset++];
            ChIndex = data[offset++];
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

            builder.AppendFormat("Rssi:{0}", this.Rssi);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Channel:{0}", this.ChIndex);

            return builder.ToString();
        }
  }
}
