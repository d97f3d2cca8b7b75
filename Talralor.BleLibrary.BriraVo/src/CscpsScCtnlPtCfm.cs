/*
 * Decodes a control point confirmation: three header bytes (Conidx, OpCode, Status) followed by a
 * CscpsScCtnlPtCfmValue union that starts on a four-byte boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsScCtnlPtCfm
    {
        public byte Conidx { get; private set; }
        public byte OpCode { get; private set; }
        public byte Status { get; private set; }
        public CscpsScCtnlPtCfmValue Value { get; private set; }

        public CscpsScCtnlPtCfm(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            OpCode = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            Status = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            // This uses the union's Alignment of 4. From start offset 0 the header ends at 3,
            // which rounds up to 4, so the value is read from offset 4.
            offset = ((offset + CscpsScCtnlPtCfmValue.Alignment - 1) / CscpsScCtnlPtCfmValue.Alignment) * CscpsScCtnlPtCfmValue.Alignment;
            Value = new CscpsScCtnlPtCfmValue(data, ref offset);
        }

    }
}
