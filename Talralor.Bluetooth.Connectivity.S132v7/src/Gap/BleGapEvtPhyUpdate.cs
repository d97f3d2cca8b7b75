using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing result of a PHY updating procedure
    /// </summary>
    public class BleGapEvtPhyUpdate : BleGapEvt
    {
        /// <summary>
        /// Gets HCI error code
        /// </summary>
        public HciErrorCode Status { get; private set; }

        /// <summary>
        /// Gets the identifier of the selected PHY for packet transmissions.
        /// </summary>
        public BleGapPhy TxPhys { get; set; }

        /// <summary>
        /// Gets the identifier of the selected PHY for packet receptions.
        /// </summary>
        public BleGapPhy RxPhys { get; set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtPhyUpdate class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtPhyUpdate(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // Three single bytes are read in fixed order: status, TX PHY, then RX PHY. Status is
            // parsed but left out of the summary.
            Status = (HciErrorCode)data[offset++];
            TxPhys = (BleGapPhy)data[offset++];
            RxPhys = (BleGapPhy)data[offset++];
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

            builder.AppendFormat("TX Phy:{0}", TxPhys);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("RX Phy:{0}", RxPhys);

            return builder.ToString();
        }
  }
}
