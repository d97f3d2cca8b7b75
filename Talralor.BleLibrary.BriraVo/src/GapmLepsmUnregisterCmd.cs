/*
 * Builds a command from an operation code and a 16-bit value. Encode writes the operation byte,
 * pads with zeros until the block's Count is even, then appends LePsm. The result is the
 * operation, one padding byte, then the value.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmLepsmUnregisterCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public UInt16 LePsm { get; private set; }

        public GapmLepsmUnregisterCmd(GapmOperationFlags operation, UInt16 lePsm)
        {
            Operation = operation;
            LePsm = lePsm;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            while ((b.Count % 2) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(LePsm);
            return b;
        }
    }
}
