namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Request to Send a Refresh Indication if Configured
    /// </summary>
    public class ScppsScanRefreshSendRsp
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// status
        /// - PRF_ERR_OK: indication sent
        /// - PROC_MSTSKIP: indication skipped since NTF config disabled
        /// - PROC_MSTERR: if no active connection or link keys not stored
        /// - PROC_INTERR: command is not known
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Reads the connection index then the status byte, leaving the offset two bytes further
        /// on.
        /// </summary>
        public ScppsScanRefreshSendRsp(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            Status = Utility.ReadUInt8(data, offset++);
        }

    }
}
