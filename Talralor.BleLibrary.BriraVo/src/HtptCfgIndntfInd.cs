/*
 * Decodes an indication of two consecutive bytes, Conidx then NtfIndCfg. Single bytes need no
 * alignment, so the offset simply advances by two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptCfgIndntfInd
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
        public HtptCfgIndntfInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            NtfIndCfg = Utility.ReadUInt8(data, offset++);
        }
    }
}
