/*
 * Represents an ATT execute-write response, which carries no fields beyond the opcode. The
 * constructor only passes the PDU on to the base class, and GetEventInfo reports just the
 * connection handle, without the opcode and payload that the base version shows.
 */
using Talralor.DotNETLibrary.Utility;
using System.Text;

namespace Talralor.Bluetooth.Hci.Att
{
    /// <summary>
    /// ATT_EXECUTE_WRITE_RSP
    /// Vol 3 Part F 3.4.6.4
    /// </summary>
    public class AttExecuteWriteResponseEvent : AttEvent
    {
        internal AttExecuteWriteResponseEvent(BleEventId eventId, ushort connectionHandle, byte[] buffer, int offset, int size)
            : base(eventId, connectionHandle, buffer, offset, size)
        {
        }

        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            return msg.ToString();
        }
    }
}
