/*
 * Encodes an encrypt command as the operation byte, then zero padding up to GapcLtk's alignment,
 * then the GapcLtk's own encoding. The class has no decoding path.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcEncryptCmd : IEncodable
    {
        private GapcOperation mOperation;
        private GapcLtk mLtk;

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

        public GapcLtk Ltk 
        {
            get
            {
                return mLtk;
            }

            private set
            {
                mLtk = value;
            }
        }

        public GapcEncryptCmd(GapcOperation operation, GapcLtk ltk)
        {
            this.Operation = operation;
            this.Ltk = ltk;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            block.Add((byte)Operation);
            // After the first byte, Count is 1. An alignment of 2 adds one zero, an alignment of 4
            // adds three, and an alignment of 1 adds none.
            while (block.Count % GapcLtk.Alignment != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.Ltk.Encode());
            return block;
        }
    }
}
