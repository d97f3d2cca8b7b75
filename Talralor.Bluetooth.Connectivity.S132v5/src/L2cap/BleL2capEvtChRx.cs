using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.DotNETLibrary.Utility;
using System;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// Event indicating that an SDU has been received on this L2CAP channel.
    /// The buffer is released when the L2CAP channel is released.
    /// </summary>
    public class BleL2capEvtChRx : BleL2capEvt
    {
        private byte[] data;

        /// <summary>
        /// The received SDU. Can be null if the event is received for credit allocation.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return data;
            }

            private set
            {
                data = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventId">the event ID of the event.</param>
        /// <param name="data">data buffer to read from.</param>
        /// <param name="offset">offset on data buffer where structure to read starts.</param>
        public BleL2capEvtChRx(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            ushort sduLength = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            ushort len = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            //skip rfu
            BufferAccess.ReadUInt32LittleEndian(data, offset);
            offset += 4;

            // A flag of 1 means the SDU bytes follow. Any other value gives null Data, as for an
            // event sent only for credit allocation.
            byte isSduBufferAvailable = data[offset++];
            if (isSduBufferAvailable == 1)
            {
                // Copies the smaller of the two lengths. For example, sduLength 100 with len 40
                // copies 40 bytes.
                int minLength = Math.Min(sduLength, len);
                Data = new byte[minLength];
                Array.Copy(data, offset, Data, 0, minLength);
                offset += minLength;
            }
            else
            {
                Data = null;
            }
        }
    }
}
