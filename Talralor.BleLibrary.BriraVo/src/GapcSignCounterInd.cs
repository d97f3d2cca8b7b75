/*
 * Decodes two 32-bit little-endian counters, the local one first. Each is read after rounding the
 * offset up to a multiple of four.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcSignCounterInd
    {
        public uint LocalSignCounter { get; private set; }

        public uint PeerSignCounter { get; private set; }

        public GapcSignCounterInd(byte[] data, ref int offset)
        {
            // Rounding up to four turns offset 1 into 4 and leaves 8 as 8.
            offset = ((offset + 3) / 4) * 4;
            this.LocalSignCounter = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;

            offset = ((offset + 3) / 4) * 4;
            this.PeerSignCounter = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;
        }
    }
}
