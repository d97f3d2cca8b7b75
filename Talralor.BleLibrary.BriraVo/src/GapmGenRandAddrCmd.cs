/*
 * Holds a command made of an operation code and a random address type. Encode writes them as two
 * bytes, operation first, with no padding between them.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmGenRandAddrCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public GapRndAddrType RndType { get; private set; }

        public GapmGenRandAddrCmd(GapmOperationFlags operation, GapRndAddrType rndType)
        {
            Operation = operation;
            RndType = rndType;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            b.Add((byte)RndType);
            return b;
        }
    }
}
