/*
 * Encodes a command made of an operation byte and two GapmOperand values, each preceded by zero
 * padding to GapmOperand.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmUseEncBlockCmd : IEncodable
    {
        public GapmOperationFlags Operation { get; private set; }
        public GapmOperand Operand1 { get; private set; }
        public GapmOperand Operand2 { get; private set; }

        public GapmUseEncBlockCmd(GapmOperationFlags operation, GapmOperand operand1, GapmOperand operand2)
        {
            Operation = operation;
            Operand1 = operand1;
            Operand2 = operand2;
        }

        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte) Operation);
            while (b.Count % GapmOperand.Alignment != 0) b.Add((byte) 0);

            // Padding is checked again before the second operand, because the first operand's
            // encoded length may not be a multiple of the alignment.
            b.Add(Operand1.Encode());
            while (b.Count % GapmOperand.Alignment != 0) b.Add((byte) 0);

            b.Add(Operand2.Encode());
            return b;
        }
    }
}
