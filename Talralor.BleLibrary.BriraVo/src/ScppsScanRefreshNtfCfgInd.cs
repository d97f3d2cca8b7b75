namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Request to Send a Refresh Indication if Configured
    /// </summary>
    public class ScppsScanRefreshNtfCfgInd
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Stored Notification configuration
        /// Supported masks
        ///  - SCPP_CFG_INTV_CHG_NTF_MASK
        /// </summary>
        public byte NtfCfg { get; private set; }

        /// <summary>
        /// Two consecutive bytes; the configuration here is one byte, unlike the 16-bit form in the
        /// client messages.
        /// </summary>
        public ScppsScanRefreshNtfCfgInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            NtfCfg = Utility.ReadUInt8(data, offset++);
        }

    }
}
