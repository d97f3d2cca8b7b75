/*
 * Represents an incoming L2CAP disconnection response on a connection. It stores the identifier,
 * which pairs it with its request, and both channel ids, and GetEventInfo prints them with the
 * connection handle.
 */
using System;
using Talralor.Bluetooth.Hci.Common;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capSignalingDisconnectionResponseEvent : ConnectionEvent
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
        /// The parameter order matches the request event: destination, then source. Both are
        /// ushort, so a swapped call still compiles.
        /// </summary>
        internal L2capSignalingDisconnectionResponseEvent(ushort connectionHandle, byte identifier,
            ushort destinationCid, ushort sourceCid)
            : base(BleEventId.L2capSignalingDisconnectionResponse, connectionHandle)
        {
            mIdentifier = identifier;
            mDestinationCid = destinationCid;
            mSourceCid = sourceCid;
        }

        protected override string GetEventInfo()
        {
            // The output has the same layout as the request event, so the two can be lined up in a
            // log.
            return String.Format("Connection Handle:{0} Identifier:{1} Destination CID:{2} Source CID:{3}",
                ConnectionHandle, Identifier, DestinationCid, SourceCid);
        }
    }
}
