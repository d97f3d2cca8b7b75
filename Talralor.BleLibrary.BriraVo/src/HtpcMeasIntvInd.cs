/*
 * Decodes an indication carrying one 16-bit interval. The offset is rounded up to even (3 becomes
 * 4, 4 stays 4), the value is read, and the offset moves 2 past it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcMeasIntvInd
    {
        private ushort intv;
        public ushort Intv
        {
            get { return intv; }
            private set { intv = value; }
        }
        public HtpcMeasIntvInd(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            Intv = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
    }
}
