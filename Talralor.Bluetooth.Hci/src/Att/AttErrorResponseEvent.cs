/*
 * Decodes an ATT error response. The base constructor stores the opcode byte and copies the rest
 * of the buffer as Payload. This constructor then rereads the same buffer for three values: the
 * opcode of the failed request, the attribute handle that request targeted and the error code.
 * GetEventInfo writes these on one comma-separated line.
 */
using System;
using Talralor.DotNETLibrary.Utility;
using System.Text;
using Talralor.Bluetooth.Core.Gatt;

namespace Talralor.Bluetooth.Hci.Att
{
    /// <summary>
    /// ATT_ERROR_RSP
    /// Vol 3 Part F 3.4.1.1
    /// </summary>
    public class AttErrorResponseEvent : AttEvent
    {
        public AttOpCode RequestOpCode { get; private set; }
        public ushort RequestAttributeHandle { get; private set; }
        public AttErrorCode ErrorCode { get; private set; }

        internal AttErrorResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int offset, int size)
            : base(eventId, connectionHandle, buffer, offset, size)
        {
            RequestOpCode = (AttOpCode)buffer[offset+1];
            // The handle is stored low byte first. Bytes 0x05, 0x00 at offset+2 read as handle 5.
            RequestAttributeHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
            ErrorCode = (AttErrorCode)buffer[offset + 4];
        }

        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (msg.Length > 0) msg.Append(", ");
            msg.AppendFormat("Request OpCode:{0}", RequestOpCode);

            if (msg.Length > 0) msg.Append(", ");
            msg.AppendFormat("Request Attribute Handle:{0}", RequestAttributeHandle);

            if (msg.Length > 0) msg.Append(", ");
            msg.AppendFormat("ErrorCode:{0}", ErrorCode);
            return msg.ToString();
        }
    }
}
