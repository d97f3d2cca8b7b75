/*
 * Parses one GapmOperand result after rounding the offset up to its alignment. With an alignment
 * of 4, offset 5 becomes (5 + 3) / 4 * 4 = 8.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmUseEncBlockInd
    {
        public GapmOperand Result { get; private set; }

        public GapmUseEncBlockInd(byte[] data, ref int offset)
        {
            offset = (offset + GapmOperand.Alignment - 1) / GapmOperand.Alignment * GapmOperand.Alignment; //Align
            Result = new GapmOperand(data, ref offset);
        }
    }
}
