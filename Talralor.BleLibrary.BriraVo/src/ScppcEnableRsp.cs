namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to the enabling of the SCPPC.
    /// </summary>
    public class ScppcEnableRsp
    {

        /// <summary>
        /// Status
        /// - PRF_ERR_OK: Scan profile has been successfully enabled.
        /// - PRF_ERR_PROC_IN_PROGRESS: Scan profile is already enabled
        /// - PRF_ERR_REQ_DISALLOWED: SCPPC role disabled in DB
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Existing handle values SCPS that will be set read or write accordingly
        /// (only present if status is ok)
        /// </summary>
        public ScpsContent Scps { get; private set; }

        /// <summary>
        /// Reads the status byte, aligns, then always parses the content, even when the status is
        /// not ok.
        /// </summary>
        public ScppcEnableRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
            // Rounds the offset up to the content's alignment before the content is read.
            offset = (offset + ScpsContent.Alignment - 1) / ScpsContent.Alignment * ScpsContent.Alignment;
            Scps = new ScpsContent(data, ref offset);
        }

    }
}
