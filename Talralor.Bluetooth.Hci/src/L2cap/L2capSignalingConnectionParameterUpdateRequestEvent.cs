/*
 * Carries a received L2CAP connection parameter update request as a connection event. Only code in
 * this assembly can create it, and it holds the raw protocol fields without converting them.
 * GetEventInfo is the only place where units are applied, for readable text.
 */
using Talralor.Bluetooth.Hci.Common;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.L2cap
{
    public class L2capSignalingConnectionParameterUpdateRequestEvent : ConnectionEvent
    {
        private readonly byte mIdentifier;
        private readonly ushort mMinInterval;
        private readonly ushort mMaxInterval;
        private readonly ushort mSlaveLatency;
        private readonly ushort mSupervisionTimeout;

        public byte Identifier
        {
            get { return mIdentifier; }
        }

        public ushort MinInterval
        {
            get { return mMinInterval; }
        }

        public ushort MaxInterval
        {
            get { return mMaxInterval; }
        }

        public ushort SlaveLatency
        {
            get { return mSlaveLatency; }
        }

        public ushort SupervisionTimeout
        {
            get { return mSupervisionTimeout; }
        }

        /// <summary>
        /// Values are stored unchecked: nothing enforces that the minimum interval is at most the
        /// maximum, or that any field is in range.
        /// </summary>
        internal L2capSignalingConnectionParameterUpdateRequestEvent(ushort connectionHandle, byte identifier,
            ushort minInterval, ushort maxInterval, ushort slaveLatency,
            ushort supervisionTimeout)
            : base(BleEventId.L2capSignalingConnectionParameterUpdateRequest, connectionHandle)
        {
            mIdentifier = identifier;
            mMinInterval = minInterval;
            mMaxInterval = maxInterval;
            mSlaveLatency = slaveLatency;
            mSupervisionTimeout = supervisionTimeout;
        }

        protected override string GetEventInfo()
        {
            // The two intervals go through Utility.TimeunitToMs with Timeunit.Unit1250Us and the
            // timeout with Timeunit.Unit10Ms, so the properties stay in raw units and only this
            // text shows milliseconds. Latency is printed as the plain stored count.
            return string.Format("Connection Handle:{0} Identifier:{1} Interval:{2}ms/{3}ms Latency:{4} Timeout:{5}ms",
                ConnectionHandle, Identifier, Utility.TimeunitToMs(MinInterval, Timeunit.Unit1250Us),
                Utility.TimeunitToMs(MaxInterval, Timeunit.Unit1250Us), SlaveLatency,
                Utility.TimeunitToMs(SupervisionTimeout, Timeunit.Unit10Ms));
        }
    }
}
