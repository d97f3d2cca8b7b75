/*
 * Decodes the disconnection event, which is made of a status byte, the two-byte handle and a
 * reason byte, and prints all three.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class DisconnectedEvent : ConnectionEvent
    {
        private Core.Hci.HciErrorCode status;
        private readonly Core.Hci.HciErrorCode reason;

        /// <summary>
        /// Get status of event.
        /// </summary>
        public Core.Hci.HciErrorCode Status
        {
            get { return status; }
            private set { status = value; }
        }

        /// <summary>
        /// Get reason for disconnect.
        /// </summary>
        public Core.Hci.HciErrorCode Reason { get { return reason; } }

        /// <summary>
        /// Status comes first, so the handle is read at offset + 1 and skipped here before the
        /// reason byte. Reason is readonly and set only here, while Status uses a private setter.
        /// </summary>
        internal DisconnectedEvent(byte[] data, int offset, int length)
            : base(BleEventId.Disconnected, BufferAccess.ReadUInt16LittleEndian(data, offset + 1))
        {
            Status = (Core.Hci.HciErrorCode)data[offset++];
            offset += 2;
            this.reason = (Core.Hci.HciErrorCode)data[offset++];
        }
        
        /// <summary>
        /// Reason is printed through the HciErrorCode enum, so a code with no named member shows as
        /// its number.
        /// </summary>
        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Status:{0}", Status);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Reason:{0}", Reason);
            return result.ToString();
        }
    }
}
