namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Structure containing the characteristic handle, descriptor handle and
    /// notification configuration of a peer device.: see ble_client_report_notify_t
    /// </summary>
    public class RscpsCfgNtfindInd
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Characteristic code
        /// </summary>
        public byte CharCode { get; private set; }

        /// <summary>
        /// Notification configuration for a connected device.
        /// </summary>
        public ushort NtfCfg { get; private set; }

        /// <summary>
        /// Reads a connection index and characteristic code byte, then a 16-bit configuration
        /// aligned to two bytes, advancing the shared offset past all three.
        /// </summary>
        public RscpsCfgNtfindInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset++);
            CharCode = Utility.ReadUInt8(data, offset++);
            // Rounds the offset up to a multiple of two, so a 16-bit field is read from an even
            // position; from offset 2 it stays 2, from 3 it moves to 4.
            offset = (offset + sizeof(ushort) - 1) / sizeof(ushort) * sizeof(ushort);
            NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + sizeof(ushort);
        }

    }
}
