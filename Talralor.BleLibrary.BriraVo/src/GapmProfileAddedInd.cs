/*
 * Decodes three 16-bit values in property order. It rounds the offset up to even before each read
 * and advances it by two bytes after each one.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmProfileAddedInd
    {
        [JsonProperty(Order = 0)]
        public UInt16 PrfTaskId { get; private set; }
        [JsonProperty(Order = 1)]
        public UInt16 PrfTaskNb { get; private set; }
        [JsonProperty(Order = 2)]
        public UInt16 StartHdl { get; private set; }

        public GapmProfileAddedInd(Byte[] data, ref int offset)
        {
            // An offset of 3 becomes 4, so the values sit at 4, 6 and 8 and offset ends at 10.
            offset = (offset + 1) / 2 * 2;
            PrfTaskId = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            PrfTaskNb = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
}
