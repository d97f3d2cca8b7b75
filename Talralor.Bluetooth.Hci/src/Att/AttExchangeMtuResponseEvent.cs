/*
 * Decodes an ATT MTU exchange response. After the base class stores the opcode and payload, the
 * constructor reads the server's receive MTU from the two bytes that follow the opcode.
 */
using Talralor.DotNETLibrary.Utility;
using System.Text;

namespace Talralor.Bluetooth.Hci.Att
{
    /// <summary>
    /// ATT_EXCHANGE_MTU_RSP
    /// Vol 3 Part F 3.4.2.2
    /// </summary>
    public class AttExchangeMtuResponseEvent : AttEvent
    {
        public ushort ServerRxMtu { get; private set; }

        internal AttExchangeMtuResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int offset, int size)
            : base(eventId, connectionHandle, buffer, offset, size)
        {
            // The value is stored low byte first. Bytes 0x00, 0x02 after the opcode give
            // ServerRxMtu 512.
            ServerRxMtu = BufferAccess.ReadUInt16LittleEndian(buffer, offset+1);
        }

        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (msg.Length > 0) msg.Append(", ");
            msg.AppendFormat("ServerRxMtu:{0}", ServerRxMtu);
            return msg.ToString();
        }
    }
}
