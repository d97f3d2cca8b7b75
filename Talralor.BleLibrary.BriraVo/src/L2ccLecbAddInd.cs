/*
 * Decodes an indication carrying PeerCid and PeerAddedCredit, two 16-bit values, and rounds the
 * offset to even before each read so they line up with padded input.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class L2ccLecbAddInd
    {
        private ushort peerCid;
        private ushort peerAddedCredit;
        public ushort PeerCid
        {
            get { return peerCid; }
            private set { peerCid = value; }
        }
        public ushort PeerAddedCredit
        {
            get { return peerAddedCredit; }
            private set { peerAddedCredit = value; }
        }
        public L2ccLecbAddInd(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            PeerCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            PeerAddedCredit = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
    }
}
