/*
 * Decodes a measurement response: a Status byte, then a 32-bit TotWheelRev aligned to a multiple
 * of four.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsNtfCscMeasRsp
    {
        public byte Status { get; private set; }
        public UInt32 TotWheelRev { get; private set; }

        public CscpsNtfCscMeasRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            // The offset is rounded up to a multiple of 4. From start offset 0, offset 1 becomes
            // 4, so three bytes are skipped, TotWheelRev comes from bytes 4 to 7, and the offset
            // ends at 8.
            offset = ((offset + 3) / 4) * 4;
            TotWheelRev = Utility.ReadUInt32LittleEndian(data, offset);
            offset = offset + 4;
        }

    }
}
