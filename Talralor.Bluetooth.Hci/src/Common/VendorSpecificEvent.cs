/*
 * Carries a vendor-specific event as raw bytes. The constructor copies payloadLength bytes
 * starting at offset into a new array, and GetEventInfo prints them as a string after a 0x prefix.
 */
using System;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class VendorSpecificEvent : BleEvent
    {
        readonly byte[] data;
        public byte[] Data {
            get { return data; }
        }

        internal VendorSpecificEvent(byte[] buffer, int offset, int payloadLength) : base(BleEventId.VendorSpecific)
        {
            data = new byte[payloadLength];
            // Copying makes Data independent of the caller's buffer. A range that runs past the
            // end of the buffer throws from Array.Copy.
            Array.Copy(buffer, offset, Data, 0, payloadLength);
        }

        protected override string GetEventInfo()
        {
            var msg = new StringBuilder();
            msg.AppendFormat("Data:0x{0}", BinaryString.ToString(Data));
            return msg.ToString();
        }
    }
}
