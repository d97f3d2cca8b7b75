/*
 * Encodes a request holding a single 16-bit Intv value. It first pads to a 2-byte boundary,
 * matching the even offsets used to decode 16-bit fields.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcWrMeasIntvReq : IEncodable
    {
        private ushort intv;
        public ushort Intv
        {
            get { return intv; }
            private set { intv = value; }
        }
        public HtpcWrMeasIntvReq(ushort intv)
        {
            Intv = intv;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % 2 != 0) { b.Add((byte)0); }
            b.Add(Intv);
            return b;
        }
    }
}
