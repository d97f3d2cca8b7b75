/*
 * Decodes the outcome of an authentication procedure. It reads a status byte, then a flags byte
 * holding the error source and the bonded and LESC bits. Security-levels, key-distribution and
 * keyset structures follow in a fixed order. Each nested constructor advances offset, so the read
 * order must match the event layout. A keyset is present only when the bonded bit is set.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEvtAuthStatus : BleGapEvt
    {
        public BleGapSecStatus AuthStatus { get; private set; }
        public BleGapSecStatusSource ErrorSource { get; private set; }

        public bool Bonded { get; private set; }
        public bool Lesc { get; private set; }

        public BleGapSecLevels Sm1Levels { get; private set; }
        public BleGapSecLevels Sm2Levels { get; private set; }

        public BleGapSecKdist KdistOwn { get; set; }
        public BleGapSecKdist KdistPeer { get; set; }
        public BleGapSecKeyset Keyset { get; set; }

        public BleGapEvtAuthStatus(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            AuthStatus = (BleGapSecStatus)data[offset];
            offset++;
            // Flags byte: bits 0–1 give the error source, bit 2 is bonded and bit 3 is LESC; 0x0D
            // gives source 1, bonded and LESC.
            Bonded = ((data[offset] & 0x04) >> 2) != 0x00;
            Lesc = ((data[offset] & 0x08) >> 3) != 0x00;
            ErrorSource = (BleGapSecStatusSource)(data[offset] & 0x03);
            offset++;
            // Mode 1 levels come before mode 2 levels, and our key distribution comes before the
            // peer's.
            Sm1Levels = new BleGapSecLevels(data, ref offset);
            Sm2Levels = new BleGapSecLevels(data, ref offset);

            KdistOwn = new BleGapSecKdist(data, ref offset);
            KdistPeer = new BleGapSecKdist(data, ref offset);
            // When not bonded, Keyset stays null and no further bytes are consumed.
            if (Bonded)
                Keyset = new BleGapSecKeyset(data, ref offset);
        }

        /// <summary>
        /// Keyset is left out of the summary text.
        /// </summary>
        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("Auth Status:{0}", AuthStatus);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Bonded:{0}", Bonded);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Lesc:{0}", Lesc);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("ErrorSource:{0}", ErrorSource);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Sm1Levels:{0}", Sm1Levels);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Sm2Levels:{0}", Sm2Levels);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("KdistOwn:{0}", KdistOwn);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("KdistPeer:{0}", KdistPeer);

            return sb.ToString();
        }
    }
}
