/*
 * Decodes a connection confirmation with a fixed layout. It holds the 16-bit LePsm and PeerCid, a
 * one-byte Accept flag, and then four 16-bit local values: LocalCid, LocalCredit, LocalMtu and
 * LocalMps. Each 16-bit field is read only after rounding the offset up to even. That rounding
 * matters only after Accept, the one odd-sized field. The caller's offset ends just past LocalMps.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class L2ccLecbConnectCfm
    {
        private ushort lePsm;
        private ushort peerCid;
        private byte accept;
        private ushort localCid;
        private ushort localCredit;
        private ushort localMtu;
        private ushort localMps;
        public ushort LePsm
        {
            get { return lePsm; }
            private set { lePsm = value; }
        }
        public ushort PeerCid
        {
            get { return peerCid; }
            private set { peerCid = value; }
        }
        public byte Accept
        {
            get { return accept; }
            private set { accept = value; }
        }
        public ushort LocalCid
        {
            get { return localCid; }
            private set { localCid = value; }
        }
        public ushort LocalCredit
        {
            get { return localCredit; }
            private set { localCredit = value; }
        }
        public ushort LocalMtu
        {
            get { return localMtu; }
            private set { localMtu = value; }
        }
        public ushort LocalMps
        {
            get { return localMps; }
            private set { localMps = value; }
        }
        public L2ccLecbConnectCfm(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            LePsm = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            PeerCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            Accept = Utility.ReadUInt8(data, offset++);
            // After Accept the offset is odd, so one padding byte is skipped. From a start of 0,
            // LePsm takes 0–1, PeerCid 2–3 and Accept 4; offset 5 rounds to 6, and LocalCid reads
            // bytes 6–7.
            offset = (offset + 1) / 2 * 2;
            LocalCid = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            LocalCredit = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            // With the offset already even, LocalMtu follows at 10 and LocalMps at 12 in the
            // start-0 case, and the offset ends at 14.
            offset = (offset + 1) / 2 * 2;
            LocalMtu = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            LocalMps = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
    }
}
