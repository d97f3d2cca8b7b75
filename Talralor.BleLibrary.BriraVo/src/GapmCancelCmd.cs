/*
 * Encodes a one-byte cancel command that holds the code of the operation to cancel, cast to a
 * single byte.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmCancelCmd : IEncodable
    {
        public GapmOperationFlags Operation { get; private set; }

        public GapmCancelCmd(GapmOperationFlags operation)
        {
            this.Operation = operation;
        }

        public DataBlock Encode()
        {
            return new DataBlock
                       {
                           (byte)this.Operation
                       };
        }
    }
}
