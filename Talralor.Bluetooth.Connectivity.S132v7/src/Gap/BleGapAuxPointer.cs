/*
 * Parses a three-byte pointer: a little-endian 16-bit offset, then a one-byte PHY value. The
 * caller's offset moves past all three bytes.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapAuxPointer
    {
        public ushort AuxOffset { get; set; }
        public BleGapPhy AuxPhy { get; set; }

        public BleGapAuxPointer(byte[] data, ref int offset)
        {
            AuxOffset = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            AuxPhy = (BleGapPhy)data[offset++];
        }
    }
}
