/*
 * Builds a command from an operation code, a byte NbKey, a BdAddr and a GapSecKeyArray, and Encode
 * writes them in that order. The two bytes go back to back. Zeros then pad the block to
 * BdAddr.Alignment before the address and to GapSecKeyArray.Alignment before Irk, and each
 * composite is written by its own Encode.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmResolvAddrCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public Byte NbKey { get; private set; }
        [JsonProperty(Order = 2)]
        public BdAddr Addr { get; private set; }
        [JsonProperty(Order = 3)]
        public GapSecKeyArray Irk { get; private set; }

        public GapmResolvAddrCmd(GapmOperationFlags operation, Byte nbKey, BdAddr addr, GapSecKeyArray irk)
        {
            Operation = operation;
            NbKey = nbKey;
            Addr = addr;
            Irk = irk;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            while ((b.Count % 1) != 0)
            {
                b.Add((byte)0);
            }

            // NbKey is written as given and is not compared with the number of keys held in Irk.
            b.Add(NbKey);
            while ((b.Count % BdAddr.Alignment) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(Addr.Encode());
            while ((b.Count % GapSecKeyArray.Alignment) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(Irk.Encode());
            return b;
        }
    }
}
