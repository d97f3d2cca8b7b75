/*
 * Decodes an indication of four 16-bit values in property order. Each value is read at an even
 * offset, and the caller's offset is left just past the last one.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmMaxDataLenInd
    {
        [JsonProperty(Order = 0)]
        public UInt16 SupptedMaxTxOctets { get; private set; }
        [JsonProperty(Order = 1)]
        public UInt16 SupptedMaxTxTime { get; private set; }
        [JsonProperty(Order = 2)]
        public UInt16 SupptedMaxRxOctets { get; private set; }
        [JsonProperty(Order = 3)]
        public UInt16 SupptedMaxRxTime { get; private set; }

        public GapmMaxDataLenInd(Byte[] data, ref int offset)
        {
            // Rounding up to even only moves an odd starting offset. For example, 5 becomes 6, so
            // the four values occupy 6 through 13 and offset ends at 14; an even start is left
            // unchanged.
            offset = (offset + 1) / 2 * 2;
            SupptedMaxTxOctets = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            SupptedMaxTxTime = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            SupptedMaxRxOctets = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            SupptedMaxRxTime = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
}
