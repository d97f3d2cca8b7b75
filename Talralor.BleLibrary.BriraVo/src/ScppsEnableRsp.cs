namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Profile enable response.
    /// </summary>
    public class ScppsEnableRsp
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Status of the request: If status is ok, SCPPS
        /// profile will be enabled and then the profile service can be start.
        /// - PRF_ERR_OK: Data transmission succeed
        /// - PRF_ERR_REQ_DISALLOWED: SCPPS role disabled in DB
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Reads the connection index and status bytes in that order, advancing the offset by two.
        /// </summary>
        public ScppsEnableRsp(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            Status = Utility.ReadUInt8(data, offset++);
        }

    }
}
