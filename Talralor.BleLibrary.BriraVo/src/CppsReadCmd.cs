/*
 * Encodes a read command as two consecutive bytes, Operation then ReadCode.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsReadCmd : IEncodable
    {        
        private byte operation;
        private byte readCode;                
        public byte Operation
        {
            get { return operation; }
            private set { operation = value; }
        }
        public byte ReadCode
        {
            get { return readCode; }
            private set { readCode = value; }
        }
                
        public CppsReadCmd(byte operation, byte readCode)
        {
            this.Operation = operation;
            this.ReadCode = readCode;
        }
        /// <summary>
        /// Operation 1 and ReadCode 3 produce the bytes 01 03.
        /// </summary>
        public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            // Any count modulo 1 is 0, so these loops add no padding between the single-byte
            // fields.
            while ((bytedatablock1.Count % 1) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((byte)this.Operation);
            while ((bytedatablock1.Count % 1) != 0)
            {
                bytedatablock1.Add((byte)0);
            }
            bytedatablock1.Add((byte)this.ReadCode);
            return bytedatablock1;
        }
}
}
