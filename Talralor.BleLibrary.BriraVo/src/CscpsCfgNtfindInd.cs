/*
 * Decodes a notification configuration indication made of two byte fields and then a 16-bit NtfCfg
 * on an even offset, and moves the caller's offset past what it read.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsCfgNtfindInd
    {
        public byte Conidx { get; private set; }
        public byte CharCode { get; private set; }
        public UInt16 NtfCfg { get; private set; }

        public CscpsCfgNtfindInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            CharCode = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            // From start offset 1 the bytes sit at 1 and 2, offset 3 rounds up to 4, and NtfCfg
            // comes from bytes 4 and 5.
            offset = ((offset + 1) / 2) * 2;
            NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }

    }
}
