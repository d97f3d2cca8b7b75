/*
 * Holds the UUID strings used to find the firmware update service and its control point, packet
 * and buttonless characteristics on a peripheral. The parameterless constructor fills in the
 * built-in constants, while the four-argument constructor and the public setters accept any
 * strings.
 */
namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class DfuServiceDefinition
    {
        /// <summary>
        /// The service UUID is given in 16-bit short form, while the three characteristic UUIDs are
        /// full 128-bit strings that differ only in their first group.
        /// </summary>
        private const string S_DFU_SERVICE_UUID = "FE59";
        private const string S_DFU_CTRLPT_UUID = "8EC90001-F315-4F60-9FB8-838830DAEA50";
        private const string S_DFU_PACKET_UUID = "8EC90002-F315-4F60-9FB8-838830DAEA50";
        private const string S_DFU_BTNLSS_UUID = "8EC90003-F315-4F60-9FB8-838830DAEA50";

        private string serviceUuid;
        private string controlPointUuid;
        private string packetUuid;
        private string buttonlessUuid;

        public string ServiceUuid
        {
            get { return this.serviceUuid; }
            set { this.serviceUuid = value; }
        }

        public string ControlPointUuid
        {
            get { return this.controlPointUuid; }
            set { this.controlPointUuid = value; }
        }

        public string PacketUuid
        {
            get { return this.packetUuid; }
            set { this.packetUuid = value; }
        }

        public string ButtonlessUuid
        {
            get { return this.buttonlessUuid; }
            set { this.buttonlessUuid = value; }
        }

        public DfuServiceDefinition()
        {
            this.ServiceUuid = DfuServiceDefinition.S_DFU_SERVICE_UUID;
            this.ControlPointUuid = DfuServiceDefinition.S_DFU_CTRLPT_UUID;
            this.PacketUuid = DfuServiceDefinition.S_DFU_PACKET_UUID;
            this.ButtonlessUuid = DfuServiceDefinition.S_DFU_BTNLSS_UUID;
        }

        /// <summary>
        /// Nulls and other formats are stored as given; nothing here parses or normalizes them.
        /// </summary>
        public DfuServiceDefinition(string serviceUuid, string controlPointUuid, string packetUuid, string buttonlessUuid)
        {
            this.ServiceUuid = serviceUuid;
            this.ControlPointUuid = controlPointUuid;
            this.PacketUuid = packetUuid;
            this.ButtonlessUuid = buttonlessUuid;
        }

    }
}
