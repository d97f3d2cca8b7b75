namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Indicate that the request message has been correctly received by RSCPS task.
    /// </summary>
    public class RscpsScCtnlPtCfm
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// OP Code
        /// </summary>
        public byte OpCode { get; private set; }

        /// <summary>
        /// Status of the message treatment
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Response value
        /// </summary>
        public RscpsScCtnlPtCfmValue Value { get; private set; }

        /// <summary>
        /// Reads three bytes, then aligns the offset to the value's alignment before decoding the
        /// value.
        /// </summary>
        public RscpsScCtnlPtCfm(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            OpCode = Utility.ReadUInt8(data, offset++);
            Status = Utility.ReadUInt8(data, offset++);
            // Uses the value's alignment of two, so after three bytes the value starts at offset 4
            // rather than 3.
            offset = (offset + RscpsScCtnlPtCfmValue.Alignment - 1) / RscpsScCtnlPtCfmValue.Alignment * RscpsScCtnlPtCfmValue.Alignment;
            Value = new RscpsScCtnlPtCfmValue(data, ref offset);
        }

    }
}
