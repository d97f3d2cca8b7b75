namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to a RSCPS_ENABLE_REQ message
    /// </summary>
    public class RscpsEnableRsp
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Status of the message treatment
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Reads two consecutive bytes and leaves the offset two bytes further on.
        /// </summary>
        public RscpsEnableRsp(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            Status = Utility.ReadUInt8(data, offset++);
        }

    }
}
