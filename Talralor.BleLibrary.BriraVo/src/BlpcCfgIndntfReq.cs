/*
 * Holds a one-byte CharCode and a ushort CfgVal and writes them into a DataBlock, inserting zero
 * bytes so that CfgVal starts at an even offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcCfgIndntfReq:IEncodable
    {
        byte charCode;
        public byte CharCode { get { return charCode; } private set { charCode = value; } }
        ushort cfgVal;
        public ushort CfgVal { get { return cfgVal; } private set { cfgVal = value; } }
        public BlpcCfgIndntfReq(byte charCode,ushort cfgVal)
        {
            CharCode = charCode;
            CfgVal = cfgVal;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // An alignment of 1 never adds padding. Every padding check in this class uses this
            // block's own Count, so offsets are measured from the block's start.
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(CharCode);
            // After CharCode the Count is 1, so one zero byte is added and CfgVal starts at offset
            // 2.
            while(block.Count % 2 != 0)
                block.Add((byte)0);
            block.Add(CfgVal);
            return block;
        }
    }
}
