/*
 * Decodes the event that reports encryption being switched on or off for a connection, from a
 * status byte, a two-byte handle and one enable byte.
 */
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;
using System.Text;

namespace Talralor.Bluetooth.Hci.Common
{
    public class EncryptionChangeEvent : ConnectionEvent
    {
        private readonly HciErrorCode status;
        private bool encryptionEnabled;

        /// <summary>
        /// Get status of command processing.
        /// </summary>
        public Core.Hci.HciErrorCode Status { get { return status; } }

        /// <summary>
        /// Get flag indicating whether encryption is currently enabled for the connection.
        /// </summary>
        public bool EncryptionEnabled
        {
            get { return encryptionEnabled; }
            private set { encryptionEnabled = value; }
        }

        /// <summary>
        /// The base call reads the handle at offset + 1, after the status, so the body skips two
        /// bytes before the flag. Any nonzero flag byte counts as enabled, not only 0x01.
        /// </summary>
        internal EncryptionChangeEvent(byte[] data, int offset, int length):
            base(BleEventId.EncryptionChange, BufferAccess.ReadUInt16LittleEndian(data, offset + 1))
        {
            this.status = (Core.Hci.HciErrorCode)data[offset++];
            offset += 2;
            EncryptionEnabled = (data[offset++] != 0x00);
        }

        /// <summary>
        /// Prints the handle, the status and the flag as True or False.
        /// </summary>
        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Status:{0}", Status);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Encrypted:{0}", EncryptionEnabled);
            return result.ToString();
        }

    }
}
