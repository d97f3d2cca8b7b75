/*
 * Decodes a 16-bit little-endian flag word from an advertising report into separate booleans and a
 * data status, and advances the caller's offset by two.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapAdvReportType
    {
        public bool Connectable { get; set; }
        public bool Scannable { get; set; }
        public bool Directed { get; set; }
        public bool ScanResponse { get; set; }
        public bool ExtendedPdu { get; set; }
        public BleGapAdvDataStatus Status { get; set; }

        public BleGapAdvReportType(byte[] data, ref int offset)
        {
            ushort typeFlags = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            Connectable = ((typeFlags & 0x0001) != 0);
            Scannable = ((typeFlags & 0x0002) != 0);
            Directed = ((typeFlags & 0x0004) != 0);
            ScanResponse = ((typeFlags & 0x0008) != 0);
            ExtendedPdu = ((typeFlags & 0x0010) != 0);
            // Bits 5 and 6 form the status. A word of 0x0023 gives Connectable and Scannable true
            // and a status value of 1.
            Status = (BleGapAdvDataStatus)((typeFlags >> 5) & 3);
        }
    }
}
