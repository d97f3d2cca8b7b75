/*
 * Decodes four 16-bit values from a little-endian buffer: interval minimum and maximum, latency
 * and timeout. It advances the caller's offset past each one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcParamUpdateReqInd
    {
        public ushort IntvMin { get; private set; }
        public ushort IntvMax { get; private set; }
        public ushort Latency { get; private set; }
        public ushort TimeOut { get; private set; }


        public GapcParamUpdateReqInd(byte[] data, ref int offset)
        {
            // Before each value the offset is rounded up to even, so a start at 1 reads from 2 and
            // ends at 10.
            offset = (offset + 1) / 2 * 2;
            IntvMin = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            IntvMax = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            Latency = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            TimeOut = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
        }
    }
}
