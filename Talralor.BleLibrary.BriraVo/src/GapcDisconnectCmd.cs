/*
 * Builds a two-byte disconnect command: the operation code followed by the disconnection reason,
 * with no padding between them. Both values are fixed at construction, and the class has no
 * decoding path.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcDisconnectCmd : IEncodable
    {
        private GapcOperation mOperation;
        private DisconnectionReason mReason;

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

        public DisconnectionReason Reason 
        {
            get
            {
                return mReason;
            }

            private set
            {
                mReason = value;
            }
        }

        public GapcDisconnectCmd(GapcOperation operation, DisconnectionReason reason)
        {
            this.Operation = operation;
            this.Reason = reason;
        }

        public DataBlock Encode()
        {
            // Each enum is cast to byte, so each contributes exactly one byte to the block,
            // operation first.
            return new DataBlock { (byte)Operation, (byte)Reason };
        }
    }
}
