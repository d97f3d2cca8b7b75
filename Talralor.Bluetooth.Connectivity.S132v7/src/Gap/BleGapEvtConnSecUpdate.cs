using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing result of an connection security level update procedure
    /// </summary>
    public class BleGapEvtConnSecUpdate : BleGapEvt
    {
        /// <summary>
        /// Gets the connection security
        /// </summary>
        public BleGapConnSec ConnectionSecurity { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtConnSecUpdate class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtConnSecUpdate(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The whole payload is one security structure. Its reader consumes bytes from the
            // offset the base left.
            this.ConnectionSecurity = new BleGapConnSec(data, ref offset);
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

            builder.AppendFormat("Connection Security:{0}", this.ConnectionSecurity);
            return builder.ToString();
        }
  }
}
