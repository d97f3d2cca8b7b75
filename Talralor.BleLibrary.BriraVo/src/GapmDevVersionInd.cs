/*
 * Decodes three single-byte fields followed by four 16-bit fields from a byte buffer, reading each
 * 16-bit field with ReadUInt16LittleEndian at an even offset. The constructor advances the
 * caller's offset past everything it reads, so the caller can go on decoding from the returned
 * position.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmDevVersionInd
    {
        [JsonProperty(Order = 0)]
        public Byte HciVer { get; private set; }
        [JsonProperty(Order = 1)]
        public Byte LmpVer { get; private set; }
        [JsonProperty(Order = 2)]
        public Byte HostVer { get; private set; }
        [JsonProperty(Order = 3)]
        public UInt16 HciSubver { get; private set; }
        [JsonProperty(Order = 4)]
        public UInt16 LmpSubver { get; private set; }
        [JsonProperty(Order = 5)]
        public UInt16 HostSubver { get; private set; }
        [JsonProperty(Order = 6)]
        public UInt16 ManufName { get; private set; }

        public GapmDevVersionInd(Byte[] data, ref int offset)
        {
            HciVer = Utility.ReadUInt8(data, offset++);
            LmpVer = Utility.ReadUInt8(data, offset++);
            HostVer = Utility.ReadUInt8(data, offset++);
            // Rounds offset up to even before each 16-bit read. Starting at 0, the three bytes end
            // at 3, rounding moves to 4, and the last field ends at 12.
            offset = (offset + 1) / 2 * 2;
            HciSubver = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            LmpSubver = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            HostSubver = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2;
            ManufName = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
}
