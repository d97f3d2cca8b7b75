/*
 * Wraps the event that reports which channel selection algorithm a connection uses, decoded from a
 * two-byte little-endian handle followed by one algorithm byte.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core.Gap;

namespace Talralor.Bluetooth.Hci.Common
{
    public class ChannelSelectionAlgorithmEvent : ConnectionEvent
    {
        private ChannelSelectionAlgorithm algorithm;

        public ChannelSelectionAlgorithm Algorithm
        {
            get { return algorithm; }
            set { algorithm = value; }
        }

        /// <summary>
        /// The base constructor reads the handle at offset before this body runs. The algorithm
        /// byte is then taken from offset + 2, and the advanced offset stays local to this call.
        /// </summary>
        internal ChannelSelectionAlgorithmEvent(byte[] data, int offset, int length)
            : base(BleEventId.ChannelSelectionAlgorithm, BufferAccess.ReadUInt16LittleEndian(data, offset)) 
        {
            offset += 2;
            Algorithm = (ChannelSelectionAlgorithm)data[offset++];
        }

        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Channel Selection Algorithm:{0}", Algorithm);
            return result.ToString();
        }

    }
}
