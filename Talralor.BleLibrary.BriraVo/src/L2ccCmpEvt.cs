/*
 * Decodes a completion event in four steps. It reads an operation code byte, casts it to
 * L2ccOperation, then reads a Status byte. After those come the 16-bit Cid and Credit, each read
 * at an even offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class L2ccCmpEvt
    {
        private L2ccOperation operation;
        private byte status;
        private ushort cid;
        private ushort credit;
        public L2ccOperation Operation
        {
            get { return operation; }
            private set { operation = value; }
        }
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public ushort Cid
        {
            get { return cid; }
            private set { cid = value; }
        }
        public ushort Credit
        {
            get { return credit; }
            private set { credit = value; }
        }
        public L2ccCmpEvt(byte[] data, ref int offset)
        {
            Operation = (L2ccOperation)Utility.ReadUInt8(data, offset++);
            Status = Utility.ReadUInt8(data, offset++);
            // From a start of 0 the two bytes leave the offset at 2, which is already even. From a
            // start of 1 they leave it at 3, which rounds to 4.
            offset = (offset + 1) / 2 * 2;
            Cid = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            Credit = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
    }
}
