/*
 * Encodes a command made of an operation byte and two 16-bit values. A zero pad byte after the
 * operation puts the octet count at an even offset, and the time follows.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcSetLePktSizeCmd : IEncodable
    {
        public GapcOperation Operation { get; private set; }

        public ushort TxOctets { get; private set; }

        public ushort TxTime { get; private set; }

        public GapcSetLePktSizeCmd(GapcOperation operation, ushort txOctets, ushort txTime)
        {
            this.Operation = operation;
            this.TxOctets = txOctets;
            this.TxTime = txTime;
        }

        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();

            res.Add((byte)this.Operation);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.TxOctets);

            // The count is already even after a 16-bit value, so this loop adds nothing here; it
            // keeps TxTime even if the fields before it change.
            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.TxTime);

            return res;
        }
    }
}
