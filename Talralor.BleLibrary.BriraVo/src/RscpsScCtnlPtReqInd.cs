namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Indicate that the request message has been correctly received by RSCPS task.
    /// </summary>
    public class RscpsScCtnlPtReqInd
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
        /// Received value
        /// </summary>
        public RscpsScCtnlPtReqIndValue Value { get; private set; }

        /// <summary>
        /// Reads two bytes, then aligns to four so the value starts on a 32-bit boundary.
        /// </summary>
        public RscpsScCtnlPtReqInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            OpCode = Utility.ReadUInt8(data, offset++);
            // After the two header bytes the offset moves from 2 to 4.
            offset = (offset + RscpsScCtnlPtReqIndValue.Alignment - 1) / RscpsScCtnlPtReqIndValue.Alignment * RscpsScCtnlPtReqIndValue.Alignment;
            Value = new RscpsScCtnlPtReqIndValue(data, ref offset);
        }

    }
}
