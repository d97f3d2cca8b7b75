/*
 * Parses a status byte followed by a ushort notification configuration that is aligned to an even
 * offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Confirmation Notification Configuration Read Response
    /// </summary>
    public class ScppcScanRefreshNtfCfgRdRsp
    {

        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Notification configuration
        /// </summary>
        public ushort NtfCfg { get; private set; }

        public ScppcScanRefreshNtfCfgRdRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
            // Starting at offset 0, the status uses byte 0. The offset is then rounded from 1 up
            // to 2, NtfCfg comes from bytes 2–3, and the offset ends at 4.
            offset = (offset + sizeof(ushort) - 1) / sizeof(ushort) * sizeof(ushort);
            NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + sizeof(ushort);
        }

    }
}
