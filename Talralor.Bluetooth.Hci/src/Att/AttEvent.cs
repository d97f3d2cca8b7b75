/*
 * Base class for ATT events on a connection. The constructor takes a PDU starting at offset, reads
 * its first byte as the opcode and copies the remaining size - 1 bytes into a new Payload array,
 * so later reuse of buffer does not change Payload. Subclasses call this first and then decode
 * their fields from the same buffer at fixed offsets from the opcode.
 */
using System;
using Talralor.Bluetooth.Hci.Common;
using System.Text;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Att
{
    public class AttEvent : ConnectionEvent
    {
        readonly AttOpCode opCode;
        readonly byte[] payload;

        public AttOpCode OpCode {
            get { return opCode; }
        }

        public byte[] Payload {
            get { return payload; }
        }

        internal AttEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int offset, int size)
            : base(eventId, connectionHandle)
        {
            opCode = (AttOpCode)buffer[offset];
            // size includes the opcode byte. A size of 0 gives a negative array length and throws.
            payload = new byte[size - 1];
            Array.Copy(buffer, offset + 1, Payload, 0, Payload.Length);
        }


        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (msg.Length > 0)
            {
                msg.Append(", ");
            }
            msg.Append(string.Format("OpCode:{0}", OpCode));

            if (msg.Length > 0)
            {
                msg.Append(", ");
            }
            msg.Append("Payload:0x" + BinaryString.ToString(Payload));
            return msg.ToString();
        }
    }
}
