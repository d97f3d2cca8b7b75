/*
 * Encodes a get-info command as exactly one byte, the operation code given at construction.
 * Nothing else is sent, and the class has no decoding path.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcGetInfoCmd : IEncodable
    {
        private GapcOperation mOperation;

        public GapcOperation Operation 
        {
            get
            {
                return mOperation;
            }

            private set
            {
                mOperation = value;
            }
        }

        public GapcGetInfoCmd(GapcOperation operation)
        {
            this.Operation = operation;
        }

        public DataBlock Encode()
        {
            return new DataBlock { (byte)Operation };
        }
    }
}
