using System;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Long term key request; layout is a two-byte connection handle, 8 random bytes, then a 2-byte
    /// Ediv.
    /// </summary>
    public class LongTermKeyRequestEvent : ConnectionEvent
    {
        byte[] mRand;
        public byte[] Rand
        {
            get { return this.mRand; }
            private set
            {
                mRand = value;
            }
        }

        byte[] mEdiv;
        public byte[] Ediv
        {
            get { return this.mEdiv; }
            private set
            {
                mEdiv = value;
            }
        }

        /// <summary>
        /// Creates a new instance of the LongTermKeyRequestEvent class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        /// <param name="offset">The data offset of the event structure</param>
        /// <param name="length">The length of the event structure</param>
        internal LongTermKeyRequestEvent(byte[] data, int offset, int length)
            : base(BleEventId.LongTermKeyRequest, BufferAccess.ReadUInt16LittleEndian(data, offset))
        {
            // Skips the handle already read by the base constructor call.
            offset += 2;
            Rand = new byte[8];
            Array.Copy(data, offset, Rand, 0, Rand.Length);
            offset += 8;
            // Ediv is kept as raw bytes in buffer order, not converted to a number.
            Ediv = new byte[2];
            Array.Copy(data, offset, Ediv, 0, Ediv.Length);
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0) sb.Append(", ");
            sb.Append("Random:0x" + BinaryString.ToString(Rand) + ", Ediv:0x" + BinaryString.ToString(Ediv));

            return sb.ToString();
        }
    }
}
