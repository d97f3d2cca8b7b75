/*
 * Parses an indication made of a one-byte AttCode followed by a CppcValueTag union that starts at
 * the next 4-byte boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcValueInd
    {        
        private byte attcode;
        private CppcValueTag value;                
        public byte AttCode
        {
            get { return attcode; }
            private set { attcode = value; }
        }
        public CppcValueTag Value
        {
            get { return value; }
            private set { this.value = value; }
        }
                
        public CppcValueInd(byte[] data, ref int offset)
        {
            this.AttCode = Utility.ReadUInt8(data, offset++);
            // After the code byte, offset 0 becomes 1 and rounds up to 4, so three padding bytes
            // are skipped.
            offset = ((offset + 4 - 1) / 4) * 4;
            this.Value = new CppcValueTag(data, ref offset);
        }
}
}
