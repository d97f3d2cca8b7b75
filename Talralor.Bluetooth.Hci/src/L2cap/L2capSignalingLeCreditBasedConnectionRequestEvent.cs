/*
 * Describes an incoming LE credit-based L2CAP connection request as a connection event. The
 * internal constructor stores the PSM, the requester's source channel id, MTU, MPS and initial
 * credit count without validation. GetEventInfo prints every field in decimal after the connection
 * handle.
 */
using System;
using Talralor.Bluetooth.Hci.Common;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capSignalingLeCreditBasedConnectionRequestEvent : ConnectionEvent
    {
        private readonly byte mIdentifier;
        private readonly ushort mLePsm;
        private readonly ushort mSourceCid;
        private readonly ushort mMtu;
        private readonly ushort mMps;
        private readonly ushort mInitialCredits;

        public byte Identifier
        {
            get { return mIdentifier; }
        }

        public ushort LePsm
        {
            get { return mLePsm; }
        }

        public ushort SourceCid
        {
            get { return mSourceCid; }
        }

        public ushort Mtu
        {
            get { return mMtu; }
        }

        public ushort Mps
        {
            get { return mMps; }
        }

        public ushort InitialCredits
        {
            get { return mInitialCredits; }
        }

        /// <summary>
        /// Five of the six values are ushort and are assigned purely by position, so swapping, for
        /// example, MTU and MPS in a call would go unnoticed.
        /// </summary>
        internal L2capSignalingLeCreditBasedConnectionRequestEvent(ushort connectionHandle, byte identifier,
            ushort lePsm, ushort sourceCid, ushort mtu, ushort mps, ushort initialCredits)
            : base(BleEventId.L2capSignalingLeCreditBasedConnectionRequest, connectionHandle)
        {
            mIdentifier = identifier;
            mLePsm = lePsm;
            mSourceCid = sourceCid;
            mMtu = mtu;
            mMps = mps;
            mInitialCredits = initialCredits;
        }

        protected override string GetEventInfo()
        {
            // All fields are printed as plain decimal numbers, with no conversion.
            return String.Format(
                "Connection Handle:{0} Identifier:{1} LE PSM:{2} Source CID:{3} MTU:{4} MPS:{5} Initial Credits:{6}",
                ConnectionHandle, Identifier, LePsm, SourceCid, Mtu, Mps, InitialCredits);
        }
    }
}
