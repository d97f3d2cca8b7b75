/*
 * Writes a single CharCode byte into a DataBlock. Its one-byte alignment adds no padding, so the
 * block holds only that value.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcRdCharReq:IEncodable
    {
        byte charCode;
        public byte CharCode { get { return charCode; } private set { charCode = value; } }
        public BlpcRdCharReq(byte charCode)
        {
            CharCode = charCode;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(CharCode);
            return block;
        }
    }
}
