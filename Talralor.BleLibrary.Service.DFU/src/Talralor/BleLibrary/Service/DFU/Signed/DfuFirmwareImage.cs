/*
 * Pairs a firmware type with two byte arrays: DfuFile fills Setup from a manifest section's .dat
 * entry and Firmware from its .bin entry.
 */
namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class DfuFirmwareImage
    {
        private DfuFirmwareImageType type;
        private byte[] setup;
        private byte[] firmware;

        public DfuFirmwareImageType Type
        {
            get { return this.type; }
            private set { this.type = value; }
        }

        public byte[] Setup
        {
            get { return this.setup; }
            private set { this.setup = value; }
        }

        public byte[] Firmware
        {
            get { return this.firmware; }
            private set { this.firmware = value; }
        }

        /// <summary>
        /// Stores the arrays as given, without copying or null checks.
        /// </summary>
        public DfuFirmwareImage(DfuFirmwareImageType type, byte[] setup, byte[] firmware)
        {
            this.Type = type;
            this.Setup = setup;
            this.Firmware = firmware;
        }
    }
}
