/*
 * Decodes a BdAddr, an address type byte, a name length byte and a GapDevNameArray, in that order.
 * Before handing the buffer and shared offset to each composite type, it aligns the offset to that
 * type's Alignment.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmPeerNameInd
    {
        [JsonProperty(Order = 0)]
        public BdAddr Addr { get; private set; }
        [JsonProperty(Order = 1)]
        public Byte AddrType { get; private set; }
        [JsonProperty(Order = 2)]
        public Byte NameLen { get; private set; }
        [JsonProperty(Order = 3)]
        public GapDevNameArray Name { get; private set; }

        public GapmPeerNameInd(Byte[] data, ref int offset)
        {
            offset = (offset + BdAddr.Alignment - 1) / BdAddr.Alignment * BdAddr.Alignment;
            Addr = new BdAddr(data, ref offset);
            AddrType = Utility.ReadUInt8(data, offset++);
            // NameLen is only stored; the GapDevNameArray constructor is not given it and sets its
            // own length.
            NameLen = Utility.ReadUInt8(data, offset++);
            offset = (offset + GapDevNameArray.Alignment - 1) / GapDevNameArray.Alignment * GapDevNameArray.Alignment;
            Name = new GapDevNameArray(data, ref offset);
        }
    }
}
