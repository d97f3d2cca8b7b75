using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing result of an connecting procedure
    /// </summary>
    public class BleGapEvtConnected : BleGapEvt
    {
        /// <summary>
        /// Gets peer device address
        /// </summary>
        public BleGapAddress PeerAddress { get; private set; }

        /// <summary>
        /// Gets connection role
        /// </summary>
        public BleGapRole Role { get; private set; }

        /// <summary>
        /// Gets connection parameter
        /// </summary>
        public BleGapConnParams ConnectionParameter { get; private set; }

        /// <summary>
        /// Gets the index of the advertisement set where the connection was initiated
        /// </summary>
        public byte AdvHandle { get; private set; }

        /// <summary>
        /// Gets the data that triggered the connection - either scan response or primary advertising
        /// </summary>
        public BleGapAdvData AdvData { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtConnected class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtConnected(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The address is variable-size, and its reader advances the offset before the role
            // byte is read.
            this.PeerAddress = new BleGapAddress(data, ref offset);
            this.Role = (BleGapRole)data[offset];
            offset++;
            this.ConnectionParameter = new BleGapConnParams(data, ref offset);
            // The length byte works as a presence marker. Only the value 1 means advertising data
            // follows; any other value leaves AdvData null.
            this.AdvHandle = data[offset++];
            byte datalength = data[offset++];
            if (datalength == 1)
            {
                this.AdvData = new BleGapAdvData(data, ref offset);
            }
            else
            {
                AdvData = null;
            }
        }

        /// <summary>
        /// Provides detailled information about the current object.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the content of the current object.</returns>
        protected override string GetEventInfo()
        {
            StringBuilder builder = new StringBuilder();

            // AdvData is never included in the summary, so a null value cannot affect it.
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

            builder.AppendFormat("Role:{0}", this.Role);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Connection Parameter:{0}", this.ConnectionParameter);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Adv Handle:{0}", this.AdvHandle);

            return builder.ToString();
        }
  }
}
