/*
 * Decodes a single byte, Size, at the caller's offset with no alignment, advancing that offset by
 * one.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmRalSizeInd
    {
        [JsonProperty(Order = 0)]
        public Byte Size { get; private set; }

        public GapmRalSizeInd(Byte[] data, ref int offset)
        {
            Size = Utility.ReadUInt8(data, offset++);
        }
    }
}
