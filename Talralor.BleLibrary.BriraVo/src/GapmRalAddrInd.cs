/*
 * Decodes an operation code byte followed by a GapBdaddr. After that byte, it rounds the offset up
 * to GapBdaddr.Alignment, then the address's constructor reads the value and advances the shared
 * offset.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmRalAddrInd
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public GapBdaddr Addr { get; private set; }

        public GapmRalAddrInd(Byte[] data, ref int offset)
        {
            Operation = (GapmOperationFlags)Utility.ReadUInt8(data, offset++);
            offset = (offset + GapBdaddr.Alignment - 1) / GapBdaddr.Alignment * GapBdaddr.Alignment;
            Addr = new GapBdaddr(data, ref offset);
        }
    }
}
