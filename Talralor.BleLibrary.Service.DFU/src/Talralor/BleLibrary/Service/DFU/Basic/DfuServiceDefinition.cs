/*
 * Holds the UUID strings for a DFU service and its control point, packet and revision entries,
 * either the built-in defaults or values supplied by the caller.
 */
namespace Talralor.BleLibrary.Service.DFU.Basic
{

    public class DfuServiceDefinition

    {

        private const string DefaultServiceUuid = "00001530-1212-efde-1523-785feabcd123";

        private const string DefaultControlPointUuid = "00001531-1212-efde-1523-785feabcd123";

        private const string DefaultPacketUuid = "00001532-1212-efde-1523-785feabcd123";



        public string ServiceUuid { get; set; }

        public string ControlPointUuid { get; set; }

        public string PacketUuid { get; set; }

        public string RevisionUuid { get; set; }



        /// <summary>
        /// Defaults exist only for service, control point and packet; revision stays null unless
        /// the other constructor is given one.
        /// </summary>
        public DfuServiceDefinition()

        {

            ServiceUuid = DefaultServiceUuid;

            ControlPointUuid = DefaultControlPointUuid;

            PacketUuid = DefaultPacketUuid;

            RevisionUuid = null;

        }



        /// <summary>
        /// The values are stored as given, with no check on their format.
        /// </summary>
        public DfuServiceDefinition(string serviceUuid, string controlPointUuid, string packetUuid, string revisionUuid = null)

        {

            ServiceUuid = serviceUuid;

            ControlPointUuid = controlPointUuid;

            PacketUuid = packetUuid;

            RevisionUuid = revisionUuid;

        }

    }

}
