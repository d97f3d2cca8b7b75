using System;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing a security request from the peer
    /// </summary>
    public class BleGapEvtSecRequest : BleGapEvt
    {
        /// <summary>
        /// Gets a value indicating whether to bond.
        /// </summary>
        public bool Bond { get; set; }

        /// <summary>
        /// Gets a value indicating whether to protect against Man-In-The-Middle attacks.
        /// </summary>
        public bool Mitm { get; set; }

        /// <summary>
        /// Gets a value indicating whether to use LE Secure Connections pairing instead of Legacy pairing.
        /// </summary>
        public bool Lesc { get; set; }

        /// <summary>
        /// Gets a value indicating whether to request keypress notifications from peer.
        /// </summary>
        public bool Keypress { get; set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtSecRequest class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtSecRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // Four flags come from one byte: bit 0 is bond, bit 1 MITM, bit 2 LESC and bit 3
            // keypress. For example, 0x06 gives Mitm and Lesc true.
            Bond = ((data[offset] & 1) != 0);
            Mitm = ((data[offset] & 2) != 0);
            Lesc = ((data[offset] & 4) != 0);
            Keypress = ((data[offset] & 8) != 0);
            // The offset advances only after all four flags are read from the same byte.
            offset++;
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

            builder.AppendFormat("Bond:{0}", this.Bond);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Mitm:{0}", this.Mitm);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Lesc:{0}", this.Lesc);

            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Keypress:{0}", this.Keypress);

            return builder.ToString();
        }
  }
}
