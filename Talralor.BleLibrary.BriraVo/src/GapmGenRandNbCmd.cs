/*
 * Holds a command carrying only an operation code. Encode returns a new block built from that code
 * cast to a single byte, with no other fields or padding.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmGenRandNbCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }

        public GapmGenRandNbCmd(GapmOperationFlags operation)
        {
            Operation = operation;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            return b;
        }
    }
}
