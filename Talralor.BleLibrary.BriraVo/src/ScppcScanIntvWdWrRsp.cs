namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Result for write scan interval window value
    /// </summary>
    public class ScppcScanIntvWdWrRsp
    {

        /// <summary>
        /// status 
        /// - PRF_ERR_OK if access succeed
        /// - PRF_ERR_INEXISTENT_HDL access not allowed
        /// - PRF_ERR_STOP_DISC_CHAR_MISSING value not found
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Consumes one status byte.
        /// </summary>
        public ScppcScanIntvWdWrRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
        }

    }
}
