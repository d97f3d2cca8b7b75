/*
 * Encodes an accept byte and two 16-bit minimum and maximum lengths for sending; there is no
 * decoding constructor.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcParamUpdateCfm : IEncodable
    {
        public byte Accept { get; private set; }
        public ushort CeLenMin { get; private set; }
        public ushort CeLenMax { get; private set; }


        public GapcParamUpdateCfm(byte accept, ushort ceLenMin, ushort ceLenMax)
        {
            Accept = accept;
 CeLenMin = ceLenMin;
 CeLenMax = ceLenMax;
        }


        public DataBlock Encode()
        {
            var b = new DataBlock();
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(Accept);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(CeLenMin);
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(CeLenMax);
            return b;
        }
    }
}
