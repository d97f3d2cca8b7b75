/*
 * Wraps a payload received on an LE credit-based L2CAP channel as a connection event. The internal
 * constructor keeps the channel id and bytes, and GetEventInfo formats them with the connection
 * handle for log output.
 */
using System;
using Talralor.Bluetooth.Hci.Common;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capLeCreditBasedDataReceivedEvent : ConnectionEvent
    {
        private readonly ushort mCid;
        private readonly byte[] mData;

        public ushort Cid
        {
            get { return mCid; }
        }

        public byte[] Data
        {
            get { return mData; }
        }

        internal L2capLeCreditBasedDataReceivedEvent(ushort connectionHandle, ushort cid, byte[] data)
            : base(BleEventId.L2capLeCreditBasedDataReceived, connectionHandle)
        {
            mCid = cid;
            // The array reference is kept as passed, so Data returns that same array and any later
            // change to it shows up here.
            mData = data;
        }

        protected override string GetEventInfo()
        {
            return String.Format("Connection Handle:{0} CID:{1} Data:0x{2}", ConnectionHandle, Cid,
                BinaryString.ToString(Data));
        }
    }
}
