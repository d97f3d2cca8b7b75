using System;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing for a timeout
    /// </summary>
    public class BleGapEvtTimeout : BleGapEvt
    {
        /// <summary>
        /// Gets the source of the timeout event.
        /// </summary>
        public BleGapTimeoutSrc Source { get; private set; }

        /// <summary>
        /// Gets the advertising or extended scanning report buffer.
        /// </summary>
        public BleData AdvReportBuffer { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtTimeout class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtTimeout(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // Only a scan timeout carries more data. Other sources leave AdvReportBuffer null and
            // read nothing further.
            Source = (BleGapTimeoutSrc) data[offset++];
            if (Source == BleGapTimeoutSrc.BLE_GAP_TIMEOUT_SRC_SCAN)
            {
                // A presence byte equal to 1 means a report buffer follows. Any other value leaves
                // AdvReportBuffer null.
                if (data[offset++] == 1)
                {
                    AdvReportBuffer = new BleData(data, ref offset);
                }
                else
                {
                    AdvReportBuffer = null;
                }
            }
        }

        /// <summary>
        /// Provides detailled information about the current object.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the content of the current object.</returns>
        protected override string GetEventInfo()
        {
            StringBuilder builder = new StringBuilder();

            // The summary always begins with the handle, so the separator check is always true.
            // The buffer is never included in the summary.
            builder.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Source:{0}", Source);

            return builder.ToString();
        }
  }
}
