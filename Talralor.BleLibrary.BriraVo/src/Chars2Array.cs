/*
 * Holds exactly two PrfCharInf entries. It decodes them one after another from a shared offset and
 * encodes them back to back.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class Chars2Array : IEncodable
    {
        public static readonly int ArrayLength = 2;
        PrfCharInf[] arrayInst;
        public static int Alignment {get{ return PrfCharInf.Alignment;}}
        public PrfCharInf[] ArrayInst { get { return arrayInst; } private set { arrayInst = value; } }
        public Chars2Array(PrfCharInf[] data)
        {
            ArrayInst = data;
        }
        public Chars2Array(byte[] data,ref int offset)
        {
            ArrayInst = new PrfCharInf[ArrayLength];
            for (int i = 0; i < ArrayLength; i++)
            {
                // Each element is aligned to PrfCharInf.Alignment by its absolute position in data
                // before it is read, and the ref offset carries on to the next element.
                offset = ((offset + (PrfCharInf.Alignment) - 1) / (PrfCharInf.Alignment)) * (PrfCharInf.Alignment);
                ArrayInst[i] = new PrfCharInf(data,ref offset);
            }
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // Writes exactly ArrayLength elements with no padding between them. Fewer elements
            // throw IndexOutOfRangeException, and any extra elements are ignored.
            for(int i = 0; i < ArrayLength; i++)
                block.Add(ArrayInst[i].Encode());
            return block;
        }
    }
}
