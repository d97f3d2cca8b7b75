/*
 * Decodes the event that announces a connection's new parameters: a status byte, a two-byte
 * handle, then interval, latency and timeout, all little-endian.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class ConnectionParameterUpdateEvent : ConnectionEvent
    {
        private Core.Hci.HciErrorCode status;
        private ConnectionParameter connectionParameter;

        /// <summary>
        /// Get status of event.
        /// </summary>
        public Core.Hci.HciErrorCode Status
        {
            get { return status; }
            private set { status = value; }
        }

        /// <summary>
        /// Get connection parameter.
        /// </summary>
        public ConnectionParameter ConnectionParameter
        {
            get { return connectionParameter; }
            private set { connectionParameter = value; }
        }

        /// <summary>
        /// The base call reads the handle at offset + 1, so the body skips it after the status.
        /// With parameter bytes 18 00, 00 00, 64 00 the event holds interval 24, latency 0 and
        /// timeout 100, which ConnectionParameter prints as 30 ms and 1000 ms.
        /// </summary>
        internal ConnectionParameterUpdateEvent(byte[] data, int offset, int length)
            : base(BleEventId.ConnectionParameterUpdate, BufferAccess.ReadUInt16LittleEndian(data, offset + 1)) 
        {
            Status = (Core.Hci.HciErrorCode)data[offset++];
            offset += 2;    //Skip connection handle
            ushort interval = BufferAccess.ReadUInt16LittleEndian(data, offset);
            ushort latency = BufferAccess.ReadUInt16LittleEndian(data, offset + 2);
            ushort timeout = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
            offset += 6;
            ConnectionParameter = new ConnectionParameter(interval, latency, timeout);
        }
        
        /// <summary>
        /// The output follows the other connection events: the handle first, then the status and
        /// the parameters in their millisecond form.
        /// </summary>
        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Status:{0}", Status);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Connection Parameter:{0}", ConnectionParameter);
            return result.ToString();
        }

    }
}
