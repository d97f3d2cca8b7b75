/*
 * Encodes a completion event as three consecutive bytes: Conidx, Operation and Status, in that
 * order.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsCmpEvt : IEncodable
    {        
        private byte conidx;
        private byte operation;
        private byte status;                
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public byte Operation
        {
            get { return operation; }
            private set { operation = value; }
        }
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
                
        public CppsCmpEvt(byte conidx, byte operation, byte status)
        {
            this.Conidx = conidx;
            this.Operation = operation;
            this.Status = status;
        }
        /// <summary>
        /// Conidx 1, Operation 2 and Status 0 produce the bytes 01 02 00.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            // Any count modulo 1 is 0, so these alignment loops never add a byte. Single-byte
            // fields need no padding.
            while ((bytedatablock1.Count % 1) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((byte)this.Conidx);
            while ((bytedatablock1.Count % 1) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((byte)this.Operation);
            while ((bytedatablock1.Count % 1) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((byte)this.Status);
            return bytedatablock1;
        }
}
}
