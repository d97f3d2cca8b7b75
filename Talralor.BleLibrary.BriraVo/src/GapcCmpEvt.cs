/*
 * Represents a completion event of two one-byte fields, an operation code and then a status. It
 * can be built from values or decoded from a buffer, and it re-encodes in the same two-byte order.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcCmpEvt : IEncodable
    {
        private GapcOperation mOperation;
        private HostStackErrorCode mStatus;
        public static int Alignment { get { return 1; } }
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

        public HostStackErrorCode Status 
        {
            get
            {
                return mStatus;
            }

            private set
            {
                mStatus = value;
            }
        }

        public GapcCmpEvt(GapcOperation operation, HostStackErrorCode status)
        {
            this.Operation = operation;
            this.Status = status;
        }

        /// <summary>
        /// Consumes exactly two bytes, operation first and then status, and advances offset by 2.
        /// </summary>
        public GapcCmpEvt(byte[] data, ref int offset)
        {
            this.Operation = (GapcOperation)Utility.ReadUInt8(data, offset++);
            this.Status = (HostStackErrorCode)Utility.ReadUInt8(data, offset++);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            block.Add((byte)this.Operation);
            block.Add((byte)this.Status);
            // With Alignment 1, every count is already a multiple, so this loop adds no padding
            // and the encoding stays two bytes long.
            while (block.Count % Alignment != 0)
            {
                block.Add((byte)0);
            }

            return block;
        }
    }
}
