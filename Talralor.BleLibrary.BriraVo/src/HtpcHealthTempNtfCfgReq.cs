/*
 * Builds a request carrying a 16-bit CfgVal and a CharCode byte. It has only Encode and no
 * decoding constructor, and it writes CfgVal on a 2-byte boundary with the byte right after it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcHealthTempNtfCfgReq : IEncodable
    {
        private ushort cfgVal;
        private byte charCode;
        public ushort CfgVal
        {
            get { return cfgVal; }
            private set { cfgVal = value; }
        }
        public byte CharCode
        {
            get { return charCode; }
            private set { charCode = value; }
        }
        public HtpcHealthTempNtfCfgReq(ushort cfgVal, byte charCode)
        {
            CfgVal = cfgVal;
            CharCode = charCode;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            // Keeps the 16-bit value on an even position, as the decoders here expect for 16-bit
            // fields.
            while (b.Count % 2 != 0) { b.Add((byte)0); }
            b.Add(CfgVal);
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(CharCode);
            return b;
        }
    }
}
