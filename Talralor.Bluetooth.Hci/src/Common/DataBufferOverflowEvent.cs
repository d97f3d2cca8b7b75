/*
 * Wraps the event that reports a data buffer overflow, keeping only the single link type byte read
 * at the given offset, which GetEventInfo prints as a number.
 */
using Talralor.DotNETLibrary.Utility;
using System.Text;

namespace Talralor.Bluetooth.Hci.Common
{
    public class DataBufferOverflowEvent : BleEvent
    {
        private readonly byte linkType;

        public byte LinkType { get { return linkType; } }

        internal DataBufferOverflowEvent(byte[] data, int offset, int length)
            : base(BleEventId.DataBufferOverflow) 
        {
            this.linkType = data[offset++];
        }

        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Link Type:{0}", LinkType);
            return result.ToString();
        }

    }
}
