/*
 * Holds the identifier and accept flag of a received L2CAP connection parameter update response,
 * with GetEventInfo printing them after the connection handle.
 */
using Talralor.Bluetooth.Hci.Common;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capSignalingConnectionParameterUpdateResponseEvent : ConnectionEvent
    {
        private readonly byte mIdentifier;
        /// <summary>
        /// Keeps the result as a bool, so any finer result code from the wire is not kept here.
        /// </summary>
        private readonly bool mAccept;

        public byte Identifier
        {
            get { return mIdentifier; }
        }

        public bool Accept
        {
            get { return mAccept; }
        }

        internal L2capSignalingConnectionParameterUpdateResponseEvent(ushort connectionHandle, byte identifier,
            bool accept)
            : base(BleEventId.L2capSignalingConnectionParameterUpdateResponse, connectionHandle)
        {
            mIdentifier = identifier;
            mAccept = accept;
        }

        protected override string GetEventInfo()
        {
            // A bool formats as True or False in this text.
            return string.Format("Connection Handle:{0} Identifier:{1} Accept:{2}", ConnectionHandle, Identifier,
                Accept);
        }
    }
}
