/*
 * Encodes a request whose whole payload is the single CharCode byte; a one-byte field fits on any
 * boundary, so no padding is needed.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcRdCharReq : IEncodable
    {
        private byte charCode;
        public byte CharCode
        {
            get { return charCode; }
            private set { charCode = value; }
        }
        public HtpcRdCharReq(byte charCode)
        {
            CharCode = charCode;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(CharCode);
            return b;
        }
    }
}
