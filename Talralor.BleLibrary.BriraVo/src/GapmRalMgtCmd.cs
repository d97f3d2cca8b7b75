/*
 * Builds a command from an operation code, a byte Nb and a GapRalDevInfoArray. Encode writes the
 * two bytes back to back, pads with zeros to GapRalDevInfoArray.Alignment, then appends the
 * array's own encoding.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmRalMgtCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public Byte Nb { get; private set; }
        [JsonProperty(Order = 2)]
        public GapRalDevInfoArray Devices { get; private set; }

        public GapmRalMgtCmd(GapmOperationFlags operation, Byte nb, GapRalDevInfoArray devices)
        {
            Operation = operation;
            Nb = nb;
            Devices = devices;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            while ((b.Count % 1) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(Nb);
            while ((b.Count % GapRalDevInfoArray.Alignment) != 0)
            {
                b.Add((byte)0);
            }

            // Nb is written as given and is not checked against the contents of Devices.
            b.Add(Devices.Encode());
            return b;
        }
    }
}
