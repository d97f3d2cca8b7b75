using System;
using System.Linq;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing result of authorization procedure
    /// </summary>
    public class BleGapEvtAuthStatus : BleGapEvt
    {
        /// <summary>
        /// Result of the authorization procedure
        /// </summary>
        public BleGapSecStatus AuthStatus { get; private set; }

        /// <summary>
        /// If auth_status is not BLE_GAP_SEC_STATUS_SUCCESS this identifies the source of the error
        /// </summary>
        public BleGapSecStatusSource ErrorSource { get; private set; }

        /// <summary>
        /// GAP bond flag, only populated if auth_status is BLE_GAP_SEC_STATUS_SUCCESS
        /// </summary>
        public bool Bonded { get; private set; }

        /// <summary>
        /// LESC pairing in progress
        /// </summary>
        public bool Lesc { get; private set; }

        /// <summary>
        /// SM 1 level negotiated during security procedure
        /// </summary>
        public BleGapSecLevels Sm1Levels { get; private set; }

        /// <summary>
        /// SM 2 level negotiated during security procedure
        /// </summary>
        public BleGapSecLevels Sm2Levels { get; private set; }

        /// <summary>
        /// Distribution flags of the keys exchanged by peer
        /// </summary>
        public BleGapSecKdist KdistOwn { get; set; }

        /// <summary>
        /// Distribution flags of the keys requested by peer
        /// </summary>
        public BleGapSecKdist KdistPeer { get; set; }

        /// <summary>
        /// Keys exchanged with peer
        /// </summary>
        public BleGapSecKeyset Keyset { get; set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtAuthStatus class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtAuthStatus(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The base constructor has already moved the offset past the common event header, so
            // the first byte read here is the status.
            AuthStatus = (BleGapSecStatus)data[offset];
            offset++;
            // One byte packs several fields: bits 0-1 hold the error source, bit 2 the bond flag
            // and bit 3 the LESC flag. For example, 0x0C gives Bonded and Lesc true with error
            // source 0.
            Bonded = ((data[offset] >> 2) & 1) != 0;
            Lesc = ((data[offset] >> 3) & 1) != 0;
            ErrorSource = (BleGapSecStatusSource)(data[offset] & 3);
            // Advance past the packed flags byte only after all three fields are read from it. The
            // nested readers below depend on the offset being correct.
            offset++;

            // Order matters. The four structures are read back to back through the shared offset,
            // so swapping any two would misparse the rest.
            Sm1Levels = new BleGapSecLevels(data, ref offset);
            Sm2Levels = new BleGapSecLevels(data, ref offset);
            KdistOwn = new BleGapSecKdist(data, ref offset);
            KdistPeer = new BleGapSecKdist(data, ref offset);
            // A keyset is present in the data only when bonding succeeded. Otherwise Keyset stays
            // null and nothing more is read.
            if (Bonded)
            {
                Keyset = new BleGapSecKeyset(data, ref offset);
            }
        }

        /// <summary>
        /// Provides detailled information about the current object.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the content of the current object.</returns>
        protected override string GetEventInfo()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("Auth Status:{0}", AuthStatus);
            // The length check is always true after an append, so a separator always follows every
            // field but the last.
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Bonded:{0}", Bonded);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Lesc:{0}", Lesc);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("ErrorSource:{0}", ErrorSource);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Sm1Levels:{0}", Sm1Levels);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("Sm2Levels:{0}", Sm2Levels);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("KdistOwn:{0}", KdistOwn);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }

            builder.AppendFormat("KdistPeer:{0}", KdistPeer);
            return builder.ToString();
        }
  }
}
