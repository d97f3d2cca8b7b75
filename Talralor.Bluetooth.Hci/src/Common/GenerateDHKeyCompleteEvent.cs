using System;
using System.Text;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Result of a Diffie-Hellman key generation; the key is copied as a fixed 32-byte block after
    /// the status byte.
    /// </summary>
    public class GenerateDHKeyCompleteEvent : BleEvent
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

        byte[] mDHKey;
        public byte[] DHKey
        {
            get { return this.mDHKey; }
            private set
            {
                mDHKey = value;
            }
        }

        /// <summary>
        /// Creates a new instance of the GenerateDHKeyCompleteEvent class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        /// <param name="offset">The data offset of the event structure</param>
        /// <param name="length">The length of the event structure</param>
        internal GenerateDHKeyCompleteEvent(byte[] data, int offset, int length)
            : base(BleEventId.GenerateDHKeyComplete)
        {
            Status = (HciErrorCode)data[offset++];
            // The key is copied whatever the status, so a failed status still yields 32 bytes
            // taken from the buffer.
            DHKey = new byte[32];
            // Throws if fewer than 33 bytes remain from the original offset.
            Array.Copy(data, offset, DHKey, 0, DHKey.Length);
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("DHKey:0x" + BinaryString.ToString(DHKey));
            return sb.ToString();
        }
    }
}
