/*
 * Holds a command made of an operation code and a LeChnlMap. Encode writes the operation byte,
 * adds zero bytes until the block's Count is a multiple of LeChnlMap.Alignment, then appends the
 * map's own encoding, so the map's position depends on that alignment.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmSetChannelMapCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public LeChnlMap Chmap { get; private set; }

        public GapmSetChannelMapCmd(GapmOperationFlags operation, LeChnlMap chmap)
        {
            Operation = operation;
            Chmap = chmap;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            while ((b.Count % LeChnlMap.Alignment) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(Chmap.Encode());
            return b;
        }
    }
}
