/*
 * Reads two little-endian 32-bit counters in order, aligning each to a four-byte boundary, and
 * leaves the caller's offset just past the second one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcSignCounterUpdatedInd
    {
        public uint LsignCounter { get; private set; }

        public uint RsignCounter { get; private set; }

        public GapcSignCounterUpdatedInd(byte[] data, ref int offset)
        {
            // For example, offset 6 becomes 8 and offset 8 stays 8.
            offset = ((offset + 3) / 4) * 4;
            this.LsignCounter = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;

            offset = ((offset + 3) / 4) * 4;
            this.RsignCounter = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;
        }
    }
}
