/*
 * Decodes an indication that holds a Conidx byte followed by a 16-bit Intv, which is read at an
 * even offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptMeasIntvChgReqInd
    {
        private byte conidx;
        private ushort intv;
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public ushort Intv
        {
            get { return intv; }
            private set { intv = value; }
        }
        public HtptMeasIntvChgReqInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            // From a start of 0 the offset is 1 after Conidx and rounds to 2, so one padding byte
            // is skipped before Intv.
            offset = (offset + 1) / 2 * 2;
            Intv = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
    }
}
