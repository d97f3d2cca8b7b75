/*
 * Decodes a characteristic read response: 16-bit Handle and Length fields, each at an even offset,
 * then a Status byte, then a ByteArray placed on that type's boundary. The ByteArray constructor
 * advances the shared offset past the bytes it reads.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcRdCharRsp
    {
        private ushort handle;
        private ushort length;
        private byte status;
        private ByteArray data;
        public ushort Handle
        {
            get { return handle; }
            private set { handle = value; }
        }
        public ushort Length
        {
            get { return length; }
            private set { length = value; }
        }
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public ByteArray Data
        {
            get { return data; }
            private set { data = value; }
        }
        public HtpcRdCharRsp(byte[] data, ref int offset)
        {
            // Rounds up to even before each 16-bit read, e.g. 1 becomes 2.
            offset = (offset + 1) / 2 * 2;
            Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            Status = Utility.ReadUInt8(data, offset++);
            // From a start of 0, Handle takes 0–1, Length 2–3 and Status 4, which leaves offset 5.
            // If ByteArray.Alignment is 4, this rounds the offset to 8.
            offset = (offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment;
            Data = new ByteArray(data, ref offset);
        }
    }
}
