/*
 * Decodes a connection-established event: the peer address, then a one-byte role, then eight bytes
 * of connection parameters, each read in turn at the advancing offset.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEvtConnected : BleGapEvt
    {
        public BleGapAddress PeerAddress { get; private set; }
        public BleGapRole Role { get; private set; }
        public BleGapConnParams ConnectionParameter { get; private set; }

        public BleGapEvtConnected(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            PeerAddress = new BleGapAddress(data, ref offset);
            Role = (BleGapRole)data[offset];
            offset++;
            // Consumes the 8 bytes that hold interval, latency and timeout in 1.25 ms and 10 ms
            // units.
            ConnectionParameter = new BleGapConnParams(data, ref offset);
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();

            // ConnectionHandle comes from the base event.
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Peer:{0}", PeerAddress);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Role:{0}", Role);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Connection Parameter:{0}", ConnectionParameter);

            return sb.ToString();
        }
    }
}
