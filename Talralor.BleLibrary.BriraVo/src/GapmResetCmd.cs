/*
 * Holds a command carrying only an operation code. Encode returns a new block containing that code
 * cast to a single byte and nothing else.
 */
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmResetCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }

        public GapmResetCmd(GapmOperationFlags operation)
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
