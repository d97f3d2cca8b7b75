/*
 * Encodes a three-byte command: the operation code, then the transmit rates, then the receive
 * rates, each cast to one byte with no padding.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcSetPhyCmd : IEncodable
    {
        public GapcOperation Operation { get; private set; }

        public GapRate TxRates { get; private set; }

        public GapRate RxRates { get; private set; }

        public GapcSetPhyCmd(GapcOperation operation, GapRate txRates, GapRate rxRates)
        {
            this.Operation = operation;
            this.TxRates = txRates;
            this.RxRates = rxRates;
        }

        public DataBlock Encode()
        {
            // The initializer order is the wire order, so reordering these entries changes the
            // command bytes.
            return new DataBlock
                       {
                           (byte)this.Operation,
                           (byte)this.TxRates,
                           (byte)this.RxRates
                       };
        }
    }
}
