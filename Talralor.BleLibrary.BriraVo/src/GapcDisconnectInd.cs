/*
 * Decodes a disconnect indication: a little-endian 16-bit handle read from an even offset,
 * followed by a one-byte reason.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcDisconnectInd
    {
        private ushort mConhdl;
        private byte mReason;

        public ushort Conhdl 
        {
            get
            {
                return mConhdl;
            }

            private set
            {
                mConhdl = value;
            }
        }

        public byte Reason 
        {
            get
            {
                return mReason;
            }

            private set
            {
                mReason = value;
            }
        }

        public GapcDisconnectInd(byte[] data, ref int offset)
        {
            // Starting at offset 1, the handle is read from bytes 2–3 and the reason from byte 4,
            // which leaves offset at 5 for the caller.
            offset = ((offset + 1) / 2) * 2;
            this.Conhdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            this.Reason = Utility.ReadUInt8(data, offset++);
        }
    }
}
