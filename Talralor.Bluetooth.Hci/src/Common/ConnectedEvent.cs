/*
 * Decodes a connection-complete event into status, role, peer address and connection parameters,
 * while ConnectionEvent keeps the handle. The constructor tells the two accepted layouts apart
 * only by their total length and throws for any other length, so a new layout needs its own
 * branch. GetEventInfo joins the decoded values into one comma-separated line.
 */
using Talralor.DotNETLibrary.Utility;
using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Common
{
    public class ConnectedEvent : ConnectionEvent
    {
        private Talralor.Bluetooth.Core.Hci.HciErrorCode status;
        private Talralor.Bluetooth.Core.BluetoothAddress peerAddress;
        private Core.Gap.Role role;
        private ConnectionParameter connectionParameter;

        /// <summary>
        /// Get status of connection attempt.
        /// </summary>
        public Core.Hci.HciErrorCode Status
        {
            get { return status; }
            private set { status = value; }
        }

        /// <summary>
        /// Get Bluetooth address.
        /// </summary>        
        public Core.BluetoothAddress PeerAddress
        {
            get { return peerAddress; }
            private set { peerAddress = value; }
        }

        /// <summary>
        /// Get role of stack.
        /// </summary> 
        public Core.Gap.Role Role
        {
            get { return role; }
            private set { role = value; }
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
        /// The handle sits after the one status byte, which is why the base call reads it at offset
        /// + 1. Offset is passed by value, so the skips inside the branches only steer this
        /// decoding and never reach the caller.
        /// </summary>
        internal ConnectedEvent(byte[] data, int offset, int length)
            : base(BleEventId.Connected, BufferAccess.ReadUInt16LittleEndian(data, offset + 1))
        {
            //BT4.1
            if (length == (1 + 2 + 1 + 1 + 6 + 2 + 2 + 2 + 1))
            {
                // In the 18-byte layout, status, handle, role, address type and six address bytes
                // come first. Interval, latency and timeout follow at offset + 11, + 13 and + 15,
                // and one last byte is not read.
                Status = (Core.Hci.HciErrorCode)data[offset++];
                offset += 2;    //Skip connection handle
                Role = (Core.Gap.Role)data[offset++];
                PeerAddress = BluetoothAddressCodec.Decode(data, ref offset);
                ushort interval = BufferAccess.ReadUInt16LittleEndian(data, offset);
                ushort latency = BufferAccess.ReadUInt16LittleEndian(data, offset + 2);
                ushort timeout = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                // The values stay in controller units: ConnectionParameter.ToString shows an
                // interval of 24 as 30 ms and a timeout of 100 as 1000 ms.
                ConnectionParameter = new ConnectionParameter(interval, latency, timeout);
            }
            //Unknown, but probably BT4.2
            else if (length == (1 + 2 + 1 + 1 + 6 + 6 + 6 + 2 + 2 + 2 + 1))
            {
                // The 30-byte layout adds two six-byte addresses after the peer address, so
                // interval, latency and timeout move to offset + 23, + 25 and + 27.
                Status = (Core.Hci.HciErrorCode)data[offset++];
                offset += 2;    //Skip connection handle
                Role = (Core.Gap.Role)data[offset++];
                PeerAddress = BluetoothAddressCodec.Decode(data, ref offset);
                offset += 6;    //Skip local resolvable address
                offset += 6;    //Skip peer resolvable address
                ushort interval = BufferAccess.ReadUInt16LittleEndian(data, offset);
                ushort latency = BufferAccess.ReadUInt16LittleEndian(data, offset + 2);
                ushort timeout = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
                offset += 6;    //Skip interval, latency and timeout
                ConnectionParameter = new ConnectionParameter(interval, latency, timeout);
            }
            else
            {
                // Construction fails with a general Exception here, so no event is returned with
                // its fields left unset.
                throw new System.Exception("Unexpected length in connect event");
            }
        }

        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Status:{0}", Status);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Peer:{0}", PeerAddress);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Role:{0}", Role);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Connection Parameter:{0}", ConnectionParameter);
            return result.ToString();
        }

    }
}
