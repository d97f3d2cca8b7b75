/*
 * Decodes three 16-bit connection values, interval, latency and SupTo, from a little-endian buffer
 * at the caller's offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent when a connection parameters have changed
    /// </summary>
    public class GapcParamUpdatedInd
    {
        public ushort ConInterval { get; private set; }
        public ushort ConLatency { get; private set; }
        public ushort SupTo { get; private set; }


        public GapcParamUpdatedInd(byte[] data, ref int offset)
        {
            // Each read is preceded by rounding the offset up to even, so from an even start the
            // offset ends six bytes later.
            offset = (offset + 1) / 2 * 2;
            ConInterval = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            ConLatency = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            SupTo = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
        }
    }
}
