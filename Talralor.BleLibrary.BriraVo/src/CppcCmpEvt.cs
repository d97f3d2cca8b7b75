/*
 * Writes an Operation byte and then a Status byte into a DataBlock. Both have byte alignment, so
 * no padding is ever added and nothing but the two values is written.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcCmpEvt:IEncodable
    {
        byte operation;
        public byte Operation { get { return operation; } private set { operation = value; } }
        byte status;
        public byte Status { get { return status; } private set { status = value; } }
        public CppcCmpEvt(byte operation,byte status)
        {
            Operation = operation;
            Status = status;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(Operation);
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(Status);
            return block;
        }
    }
}
