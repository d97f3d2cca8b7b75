/*
 * Decodes an MTU exchange response whose only field after the status header is the server's 16-bit
 * receive MTU, read little-endian. GetEventInfo lists the connection handle, status, error handle
 * and that MTU in a comma-separated line.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
    public class BleGattcEvtExchangeMtuRsp : BleGattcEvtStatus
    {
        public ushort ServerRxMtu { get; private set; }

        public BleGattcEvtExchangeMtuRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            ServerRxMtu = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            // sb is never empty after the first AppendFormat, so each of these checks always adds
            // the separator.
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("GATT Status:{0}", GattStatus);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Error Handle:{0}", ErrorHandle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Server RX MTU:{0}", ServerRxMtu);
            return sb.ToString();
        }
    }
}
