/*
 * Encodes a request of two bytes, Conidx followed by NtfIndCfg, which are written back to back
 * with nothing between them. This is the same layout that HtptCfgIndntfInd decodes, so the same
 * field order holds in both directions.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptEnableReq : IEncodable
    {
        private byte conidx;
        private byte ntfIndCfg;
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public byte NtfIndCfg
        {
            get { return ntfIndCfg; }
            private set { ntfIndCfg = value; }
        }
        public HtptEnableReq(byte conidx, byte ntfIndCfg)
        {
            Conidx = conidx;
            NtfIndCfg = ntfIndCfg;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(Conidx);
            while (b.Count % 1 != 0) { b.Add((byte)0); }
            b.Add(NtfIndCfg);
            return b;
        }
    }
}
