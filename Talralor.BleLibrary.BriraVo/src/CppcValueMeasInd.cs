/*
 * Parses a measurement indication: one AttCode byte, then a CppcValueTag read from the next
 * multiple of 4.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcValueMeasInd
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
                
        public CppcValueMeasInd(byte[] data, ref int offset)
        {
            this.AttCode = Utility.ReadUInt8(data, offset++);
            // Starting at offset 8, the code byte leaves 9, which rounds up to 12 before the union
            // is parsed.
            offset = ((offset + 4 - 1) / 4) * 4;
            this.Value = new CppcValueTag(data, ref offset);
        }
}
}
