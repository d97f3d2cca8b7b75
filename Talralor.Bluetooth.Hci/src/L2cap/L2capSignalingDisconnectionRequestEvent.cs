/*
 * Represents an incoming L2CAP disconnection request on a connection. It keeps the signaling
 * identifier and both channel ids exactly as given, and GetEventInfo lists them in decimal.
 */
using Talralor.Bluetooth.Hci.Common;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capSignalingDisconnectionRequestEvent : ConnectionEvent
    {
        private readonly byte mIdentifier;
        private readonly ushort mDestinationCid;
        private readonly ushort mSourceCid;

        public byte Identifier
        {
            get { return mIdentifier; }
        }

        public ushort DestinationCid
        {
            get { return mDestinationCid; }
        }

        public ushort SourceCid
        {
            get { return mSourceCid; }
        }

        /// <summary>
        /// The constructor takes the destination id before the source id. Callers must keep this
        /// order, because both are ushort and a swap would not be caught at compile time.
        /// </summary>
        internal L2capSignalingDisconnectionRequestEvent(ushort connectionHandle, byte identifier, ushort destinationCid,
            ushort sourceCid)
            : base(BleEventId.L2capSignalingDisconnectionRequest, connectionHandle)
        {
            mIdentifier = identifier;
            mDestinationCid = destinationCid;
            mSourceCid = sourceCid;
        }

        protected override string GetEventInfo()
        {
            // CIDs print in decimal, not hex.
            return string.Format("Connection Handle:{0} Identifier:{1} Destination CID:{2} Source CID:{3}",
                ConnectionHandle, Identifier, DestinationCid, SourceCid);
        }
    }
}
