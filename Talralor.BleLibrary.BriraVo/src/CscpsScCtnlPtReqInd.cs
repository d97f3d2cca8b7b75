/*
 * Decodes a control point request indication: Conidx and OpCode bytes, then a
 * CscpsScCtnlPtReqIndValue union aligned to four bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsScCtnlPtReqInd
    {
        public byte Conidx { get; private set; }
        public byte OpCode { get; private set; }
        public CscpsScCtnlPtReqIndValue Value { get; private set; }

        public CscpsScCtnlPtReqInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            OpCode = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            // From start offset 0 the header ends at 2, which rounds up to 4 for the union.
            offset = ((offset + CscpsScCtnlPtReqIndValue.Alignment - 1) / CscpsScCtnlPtReqIndValue.Alignment) * CscpsScCtnlPtReqIndValue.Alignment;
            Value = new CscpsScCtnlPtReqIndValue(data, ref offset);
        }

    }
}
