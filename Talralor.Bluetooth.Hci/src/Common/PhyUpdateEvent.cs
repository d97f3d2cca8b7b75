/*
 * Parses a PHY update event for one connection into its status and its transmit and receive PHYs.
 * The payload is a status byte, a little-endian connection handle, and one byte each for the TX
 * and RX PHY. ToPhy maps those bytes to Phy values and throws on anything else, which aborts
 * construction.
 */
using System;
using System.Text;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class PhyUpdateEvent : ConnectionEvent
    {
        HciErrorCode mStatus;
        public HciErrorCode Status
        {
            get { return this.mStatus; }
            private set
            {
                mStatus = value;
            }
        }

        Phy mTxPhy;
        public Phy TxPhy
        {
            get { return this.mTxPhy; }
            set { this.mTxPhy = value; }
        }

        Phy mRxPhy;
        public Phy RxPhy
        {
            get { return this.mRxPhy; }
            set { this.mRxPhy = value; }
        }

        /// <summary>
        /// Creates a new instance of the PhyUpdateEvent class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        /// <param name="offset">The data offset of the event structure</param>
        /// <param name="length">The length of the event structure</param>
        internal PhyUpdateEvent(byte[] data, int offset, int length)
            : base(BleEventId.PhyUpdate, BufferAccess.ReadUInt16LittleEndian(data, offset + 1))
        {
            // The base call has already read the handle at offset + 1, so here the status is taken
            // from offset and the handle's two bytes are skipped.
            Status = (HciErrorCode)data[offset++];
            offset += 2;
            TxPhy = ToPhy(data[offset++]);
            RxPhy = ToPhy(data[offset++]);
        }

        /// <summary>
        /// Maps 1 to Le1M, 2 to Le2M and 3 to LeCoded; 0 or any value above 3 throws, e.g. 0x04
        /// gives "Invalid phy value received (0x04)".
        /// </summary>
        static Phy ToPhy(byte phy)
        {
            switch (phy)
            {
                case 1:
                    return Phy.Le1M;
                case 2:
                    return Phy.Le2M;
                case 3:
                    return Phy.LeCoded;
                default:
                    throw new Exception(string.Format("Invalid phy value received (0x{0:x2})", phy));
            }
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Status:{0}", Status);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("TX Phy:{0}", TxPhy);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("RX Phy:{0}", RxPhy);
            return sb.ToString();
        }
    }
}
