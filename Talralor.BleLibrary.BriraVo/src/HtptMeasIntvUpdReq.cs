/*
 * Encodes a request whose only payload is the 16-bit MeasIntv. It is preceded by padding to a
 * 2-byte boundary, the same even alignment used when decoding 16-bit fields.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptMeasIntvUpdReq : IEncodable
    {
        private ushort measIntv;
        public ushort MeasIntv
        {
            get { return measIntv; }
            private set { measIntv = value; }
        }
        public HtptMeasIntvUpdReq(ushort measIntv)
        {
            MeasIntv = measIntv;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % 2 != 0) { b.Add((byte)0); }
            b.Add(MeasIntv);
            return b;
        }
    }
}
