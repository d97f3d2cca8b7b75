using System.Linq;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Event containing scan request report from anonymouse advertiser
    /// </summary>
    public class BleGapEvtScanReqReport : BleGapEvt
    {
        /// <summary>
        /// Gets the index of the advertisement set where the scan request was received.
        /// </summary>
        public byte AdvHandle { get; private set; }

        /// <summary>
        /// Gets RSSI.
        /// </summary>
        public sbyte Rssi { get; private set; }

        /// <summary>
        /// Gets a peer address.
        /// </summary>
        public BleGapAddress PeerAddress { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BleGapEvtScanReqReport class
        /// </summary>
        /// <param name="eventId">Custom Event ID</param>
        /// <param name="data">Raw data</param>
        /// <param name="offset">Current position in data array</param>
        public BleGapEvtScanReqReport(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
        {
            // The advertising handle comes before the RSSI, and the address follows last. The RSSI
            // byte is signed, so 0xB0 gives -80.
            this.AdvHandle = data[offset++];
            this.Rssi = (sbyte)data[offset++];
            PeerAddress = new BleGapAddress(data, ref offset);
        }
    }
}
