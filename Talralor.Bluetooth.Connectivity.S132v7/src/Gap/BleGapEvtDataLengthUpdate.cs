using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing result of an data length updating procedure
    /// </summary>
    public class BleGapEvtDataLengthUpdate : BleGapEvt
    {
        /// <summary>
        /// Gets the effective data length parameters
        /// </summary>
        public BleGapDataLengthParams EffectiveParams { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtDataLengthUpdate class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtDataLengthUpdate(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // These are the effective parameters after the update, read as one structure right
            // after the common header.
            EffectiveParams = new BleGapDataLengthParams(data, ref offset);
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

            builder.AppendFormat("Data Length Parameter:{0}", this.EffectiveParams);

            return builder.ToString();
        }
  }
}
