/*
 * Decodes an encrypt-request indication. First a little-endian 16-bit Ediv is read from an even
 * offset. Then a RandNb is parsed after rounding up to that type's alignment, and the RandNb
 * parser leaves offset after its bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcEncryptReqInd
    {
        private ushort mEdiv;
        private RandNb mRandNb;

        public ushort Ediv 
        {
            get
            {
                return mEdiv;
            }

            private set
            {
                mEdiv = value;
            }
        }

        public RandNb RandNb 
        {
            get
            {
                return mRandNb;
            }

            private set
            {
                mRandNb = value;
            }
        }

        public GapcEncryptReqInd(byte[] data, ref int offset)
        {
            // Offset 1 rounds up to 2, so Ediv comes from bytes 2–3, and the RandNb alignment then
            // starts from offset 4.
            offset = ((offset + 1) / 2) * 2;
            this.Ediv = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = ((offset + RandNb.Alignment - 1) / RandNb.Alignment) * RandNb.Alignment;
            this.RandNb = new RandNb(data, ref offset);
        }
    }
}
