/*
 * Parses the completion of a remote features read for one connection. The payload is a status
 * byte, a little-endian connection handle read by the base constructor at offset + 1, and an
 * 8-byte feature bitmask. The bitmask is copied into a fresh array and handed to
 * SupportedFeatures.
 */
using System;
using System.Text;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class ReadRemoteFeaturesCompleteEvent : ConnectionEvent
    {
        HciErrorCode mStatus;
        public HciErrorCode Status
        {
            get { return this.mStatus; }
            private set
            {
                mStatus = value;
            }
        }

        SupportedFeatures mRemoteFeatures;
        public SupportedFeatures RemoteFeatures
        {
            get { return this.mRemoteFeatures; }
            private set
            {
                mRemoteFeatures = value;
            }
        }

        /// <summary>
        /// Creates a new instance of the ReadRemoteFeaturesCompleteEvent class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        /// <param name="offset">The data offset of the event structure</param>
        /// <param name="length">The length of the event structure</param>
        internal ReadRemoteFeaturesCompleteEvent(byte[] data, int offset, int length)
            : base(BleEventId.ReadRemoteFeaturesComplete, BufferAccess.ReadUInt16LittleEndian(data, offset + 1))
        {
            // The status sits before the handle, which is why the base call reads at offset + 1
            // and this step skips two bytes after the status.
            Status = (HciErrorCode)data[offset++];
            offset += 2;
            // A separate 8-byte copy keeps the feature object independent of the receive buffer.
            var remotef = new Byte[8];
            Array.Copy(data, offset, remotef, 0, remotef.Length);
            RemoteFeatures = new SupportedFeatures(remotef);
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Status:{0}", Status);
            if (sb.Length > 0) sb.Append(", ");
            sb.Append("Remote Features:0x" + BinaryString.ToString(RemoteFeatures.Bitmask));
            return sb.ToString();
        }
    }
}
