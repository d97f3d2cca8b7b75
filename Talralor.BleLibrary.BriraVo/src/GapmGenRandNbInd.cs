/*
 * Decodes an indication whose sole field is a RandNb. It first rounds the caller's offset up to
 * RandNb.Alignment, then lets RandNb's constructor read the value and advance the offset.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmGenRandNbInd
    {
        [JsonProperty(Order = 0)]
        public RandNb Randnb { get; private set; }

        public GapmGenRandNbInd(Byte[] data, ref int offset)
        {
            offset = (offset + RandNb.Alignment - 1) / RandNb.Alignment * RandNb.Alignment;
            Randnb = new RandNb(data, ref offset);
        }
    }
}
