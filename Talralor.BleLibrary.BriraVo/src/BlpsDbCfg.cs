/*
 * Writes a ushort Features and then a PrflCfg byte into a DataBlock, adding zero bytes only where
 * the running Count requires it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpsDbCfg:IEncodable
    {
        ushort features;
        public ushort Features { get { return features; } private set { features = value; } }
        byte prflCfg;
        public byte PrflCfg { get { return prflCfg; } private set { prflCfg = value; } }
        public BlpsDbCfg(ushort features,byte prflCfg)
        {
            Features = features;
            PrflCfg = prflCfg;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // The block is still empty here, so Features always starts at offset 0 with no
            // padding.
            while(block.Count % 2 != 0)
                block.Add((byte)0);
            block.Add(Features);
            // Byte alignment never pads, so PrflCfg follows Features directly and no padding is
            // added at the end.
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(PrflCfg);
            return block;
        }
    }
}
