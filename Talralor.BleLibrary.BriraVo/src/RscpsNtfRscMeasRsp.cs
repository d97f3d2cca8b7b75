namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to a RSCPS_NTF_RSC_MEAS_REQ message.
    /// </summary>
    public class RscpsNtfRscMeasRsp
    {

        /// <summary>
        /// Status of the message treatment
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Consumes a single status byte.
        /// </summary>
        public RscpsNtfRscMeasRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
        }

    }
}
