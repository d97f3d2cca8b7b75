/*
 * Decodes an enable response made of a status byte followed by an HtpcHtsContent block, which
 * starts on that block's alignment boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcEnableRsp
    {
        private byte status;
        private HtpcHtsContent hts;
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public HtpcHtsContent Hts
        {
            get { return hts; }
            private set { hts = value; }
        }
        public HtpcEnableRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
            // Skips the padding after the status byte, e.g. offset 1 with an Alignment of 4
            // becomes 4.
            offset = (offset + HtpcHtsContent.Alignment - 1) / HtpcHtsContent.Alignment * HtpcHtsContent.Alignment;
            Hts = new HtpcHtsContent(data, ref offset);
        }
    }
}
