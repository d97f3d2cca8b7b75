using System;
using System.Text;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Local public key result; the key is a fixed 64-byte block following the status byte.
    /// </summary>
    public class ReadLocalP256PublicKeyCompleteEvent : BleEvent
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

        byte[] mPublicKey;
        public byte[] PublicKey
        {
            get { return this.mPublicKey; }
            private set
            {
                mPublicKey = value;
            }
        }

        /// <summary>
        /// Creates a new instance of the ReadLocalP256PublicKeyCompleteEvent class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        /// <param name="offset">The data offset of the event structure</param>
        /// <param name="length">The length of the event structure</param>
        internal ReadLocalP256PublicKeyCompleteEvent(byte[] data, int offset, int length)
            : base(BleEventId.ReadLocalP256PublicKeyComplete)
        {
            Status = (HciErrorCode)data[offset++];
            // The key is copied even when the status reports failure.
            PublicKey = new byte[64];
            // Throws if fewer than 65 bytes remain from the original offset.
            Array.Copy(data, offset, PublicKey, 0, PublicKey.Length);
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Public Key:0x" + BinaryString.ToString(PublicKey));
            return sb.ToString();
        }
    }
}
