/*
 * Encodes an IRK-setting command: one operation byte, zero padding up to the key type's alignment,
 * then the key's own encoding.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmSetIrkCmd : IEncodable
    {
        public GapmOperationFlags Operation { get; private set; }
        public GapSecKey Irk { get; private set; }

        public GapmSetIrkCmd(GapmOperationFlags operation, GapSecKey irk)
        {
            Operation = operation;
            Irk = irk;
        }

        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte) Operation);
            while (b.Count % GapSecKey.Alignment != 0) b.Add((byte) 0);

            // The key starts at the first multiple of GapSecKey.Alignment at or after length 1.
            b.Add(Irk.Encode());
            return b;
        }
    }
}
