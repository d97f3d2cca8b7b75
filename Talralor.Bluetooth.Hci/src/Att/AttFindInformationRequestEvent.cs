/*
 * Decodes an ATT find-information request into the handle range it asks about. After the base
 * class stores the opcode and payload, the constructor reads two little-endian 16-bit values at 1
 * and 3 bytes past the opcode. GetEventInfo lists the connection handle and both ends of the
 * range.
 */
using Talralor.DotNETLibrary.Utility;
using System.Text;

namespace Talralor.Bluetooth.Hci.Att
{
    /// <summary>
    /// ATT_FIND_INFORMATION_REQ
    /// Vol 3 Part F 3.4.3.1
    /// </summary>
    public class AttFindInformationRequestEvent : AttEvent
    {
        public ushort StartingHandle { get; private set; }
        public ushort EndingHandle { get; private set; }

        internal AttFindInformationRequestEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int offset, int size)
            : base(eventId, connectionHandle, buffer, offset, size)
        {
            StartingHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset+1);
            // Bytes 0x01, 0x00, 0xFF, 0xFF after the opcode give StartingHandle 1 and EndingHandle
            // 65535.
            EndingHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 3);
        }

        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (msg.Length > 0) msg.Append(", ");
            msg.AppendFormat("StartingHandle:{0}", StartingHandle);
            if (msg.Length > 0) msg.Append(", ");
            msg.AppendFormat("EndingHandle:{0}", EndingHandle);
            return msg.ToString();
        }
    }
}
