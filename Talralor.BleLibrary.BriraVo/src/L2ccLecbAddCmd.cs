/*
 * Encodes a command made of Operation as one byte, then PktId, then LocalCid and Credit, with each
 * 16-bit field preceded by padding to a 2-byte boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class L2ccLecbAddCmd : IEncodable
    {
        private L2ccOperation operation;
        private byte pktId;
        private ushort localCid;
        private ushort credit;
        public L2ccOperation Operation
        {
            get { return operation; }
            private set { operation = value; }
        }
        public byte PktId
        {
            get { return pktId; }
            private set { pktId = value; }
        }
        public ushort LocalCid
        {
            get { return localCid; }
            private set { localCid = value; }
        }
        public ushort Credit
        {
            get { return credit; }
            private set { credit = value; }
        }
        public L2ccLecbAddCmd(L2ccOperation operation, byte pktId, ushort localCid, ushort credit)
        {
            Operation = operation;
            PktId = pktId;
            LocalCid = localCid;
            Credit = credit;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            // The enum is cast to a byte, matching the single byte that L2ccCmpEvt reads back as
            // its operation.
            b.Add((byte)Operation);
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(PktId);
            // If the block starts empty, the two bytes leave the count at 2, so LocalCid needs no
            // padding and Credit follows right after it.
            while (b.Count % 2 != 0) { b.Add((byte)0); }
            b.Add(LocalCid);
            while (b.Count % 2 != 0) { b.Add((byte)0); }
            b.Add(Credit);
            return b;
        }
    }
}
