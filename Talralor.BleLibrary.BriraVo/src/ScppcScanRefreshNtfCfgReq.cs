/*
 * Encodes a single ushort notification configuration for the scan refresh request.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Enable Notification Configuration.
    /// </summary>
    public class ScppcScanRefreshNtfCfgReq : IEncodable
    {

        /// <summary>
        /// Notification Configuration
        /// Supported masks
        ///  - SCPP_CFG_INTV_CHG_NTF_MASK
        /// </summary>
        public ushort NtfCfg { get; private set; }

        public ScppcScanRefreshNtfCfgReq(ushort ntfCfg)
        {
            NtfCfg = ntfCfg;
        }

        public DataBlock Encode()
        {
            var block = new DataBlock();
            // The block is new and empty, and 0 % 2 is 0, so no padding byte is added before
            // NtfCfg.
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(NtfCfg);
            return block;
        }

    }
}
