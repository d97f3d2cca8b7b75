/*
 * Decodes a confirmation holding a Conidx byte and a Status byte in that order; neither needs
 * padding, so the offset grows by exactly two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptMeasIntvChgCfm
    {
        private byte conidx;
        private byte status;
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public HtptMeasIntvChgCfm(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
