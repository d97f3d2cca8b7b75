/*
 * Decodes a signing result: an operation byte, a 16-bit length at the next even offset, then the
 * signed message array at its own alignment. The shared offset advances across all three.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcSignInd
    {
        public GapcOperation Operation { get; private set; }

        public ushort ByteLen { get; private set; }

        public ByteArray SignedMsg { get; private set; }

        public GapcSignInd(byte[] data, ref int offset)
        {
            this.Operation = (GapcOperation)Utility.ReadUInt8(data, offset++);

            // After an operation byte read at offset 0 the offset is 1, which rounds up to 2.
            offset = ((offset + 1) / 2) * 2;

            this.ByteLen = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;

            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment;
            this.SignedMsg = new ByteArray(data, ref offset);
        }
    }
}
