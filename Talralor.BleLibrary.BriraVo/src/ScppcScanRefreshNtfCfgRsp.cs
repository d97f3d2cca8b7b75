namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Confirmation Notification Configuration Write response
    /// </summary>
    public class ScppcScanRefreshNtfCfgRsp
    {

        /// <summary>
        /// Status
        /// - PROC_NOT_MSTD: Received a refresh during an on-going one
        ///     Request to the GATT Client to issue this request again
        ///     after a received to OP_SCP_REFR_SEND in this service instance
        /// - PRF_ERR_OK: Otherwise
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Consumes one status byte.
        /// </summary>
        public ScppcScanRefreshNtfCfgRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
        }

    }
}
