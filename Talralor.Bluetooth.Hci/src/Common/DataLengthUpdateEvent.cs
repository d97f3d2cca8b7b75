/*
 * Decodes the event that reports new maximum payload sizes and transmission times for a connection
 * from ten little-endian bytes: the handle, then transmit octets, transmit time, receive octets
 * and receive time.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class DataLengthUpdateEvent : ConnectionEvent
    {
        private ushort maxTxOctets;
        private ushort maxRxOctets;
        private ushort maxTxTimeUs;
        private ushort maxRxTimeUs;

        public ushort MaxTxOctets
        {
            get { return maxTxOctets; }
            set { maxTxOctets = value; }
        }

        public ushort MaxRxOctets
        {
            get { return maxRxOctets; }
            set { maxRxOctets = value; }
        }

        public ushort MaxTxTimeUs
        {
            get { return maxTxTimeUs; }
            set { maxTxTimeUs = value; }
        }

        public ushort MaxRxTimeUs
        {
            get { return maxRxTimeUs; }
            set { maxRxTimeUs = value; }
        }

        /// <summary>
        /// The read order is fixed by the wire layout and differs from the order in which the
        /// properties are declared, so offsets 2, 4, 6 and 8 map to Tx octets, Tx time, Rx octets
        /// and Rx time.
        /// </summary>
        internal DataLengthUpdateEvent(byte[] data, int offset, int length)
            : base(BleEventId.DataLengthUpdate, BufferAccess.ReadUInt16LittleEndian(data, offset)) 
        {
            MaxTxOctets = BufferAccess.ReadUInt16LittleEndian(data, offset + 2);
            MaxTxTimeUs = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
            MaxRxOctets = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);
            MaxRxTimeUs = BufferAccess.ReadUInt16LittleEndian(data, offset + 8);
        }

        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (result.Length > 0) { result.Append(", "); }
            // Each octet count is shown next to its time in microseconds, as in TX:27Bytes,328us.
            result.Append(string.Format("Data Length Parameter - TX:{0}Bytes,{1}us RX:{2}Bytes,{3}us",MaxTxOctets, MaxTxTimeUs, MaxRxOctets,MaxRxTimeUs));
            return result.ToString();
        }

    }
}
