/*
 * Writes a ConType byte and then a BpsContent into a DataBlock, with zero bytes between them so
 * the nested content starts at a multiple of BpsContent.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcEnableReq:IEncodable
    {
        byte conType;
        public byte ConType { get { return conType; } private set { conType = value; } }
        BpsContent bps;
        public BpsContent Bps { get { return bps; } private set { bps = value; } }
        public BlpcEnableReq(byte conType,BpsContent bps)
        {
            ConType = conType;
            Bps = bps;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(ConType);
            // ConType leaves Count at 1. If BpsContent.Alignment were 4, three zero bytes would be
            // added here before the nested block.
            while(block.Count % (BpsContent.Alignment) != 0)
                block.Add((byte)0);
            // Bps must be non-null. Its Encode pads relative to its own block start, which is why
            // this step aligns first.
            block.Add(Bps.Encode());
            return block;
        }
    }
}
