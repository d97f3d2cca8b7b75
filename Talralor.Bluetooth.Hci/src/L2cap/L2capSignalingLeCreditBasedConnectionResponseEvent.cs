/*
 * Carries an already decoded answer to an LE credit based connection request. It ties the
 * identifier, destination CID, MTU, MPS, initial credits and result to a connection handle.
 */
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capSignalingLeCreditBasedConnectionResponseEvent : Common.ConnectionEvent
    {
        private readonly byte identifier;
        private readonly ushort destinationCid;
        private readonly ushort mtu;
        private readonly ushort mps;
        private readonly ushort initialCredits;
        private readonly LeCreditBasedConnectionResponseResult result;

        public byte Identifier { get { return identifier; } }
        public ushort DestinationCid { get { return destinationCid; } }
        public ushort Mtu { get { return mtu; } }
        public ushort Mps { get { return mps; } }
        public ushort InitialCredits { get { return initialCredits; } }
        public LeCreditBasedConnectionResponseResult Result { get { return result; } }

        /// <summary>
        /// Unlike the byte-array constructors of the other connection events, this one parses no
        /// bytes: the caller supplies every value, and the connection handle goes straight to
        /// ConnectionEvent.
        /// </summary>
        internal L2capSignalingLeCreditBasedConnectionResponseEvent(ushort connectionHandle, byte identifier, ushort destinationCid, ushort mtu, ushort mps, ushort initialCredits, LeCreditBasedConnectionResponseResult result)
            : base(BleEventId.L2capSignalingLeCreditBasedConnectionResponse, connectionHandle)
        {
            this.identifier = identifier;
            this.destinationCid = destinationCid;
            this.mtu = mtu;
            this.mps = mps;
            this.initialCredits = initialCredits;
            this.result = result;
        }

        /// <summary>
        /// Fields are separated by single spaces, not by the comma and space that most other events
        /// use.
        /// </summary>
        protected override string GetEventInfo()
        {
            return string.Format("Connection Handle:{0} Identifier:{1} Destination CID:{2} MTU:{3} MPS:{4} Initial Credits:{5} Result:{6}",
                ConnectionHandle, Identifier, DestinationCid, Mtu, Mps, InitialCredits, Result);
        }

    }
}
