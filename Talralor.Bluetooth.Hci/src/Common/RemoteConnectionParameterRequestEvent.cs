/*
 * Parses a remote peer's request to change connection parameters into four read-only 16-bit
 * values. The connection handle comes first and is read by the base constructor. The constructor
 * then skips it and reads minimum interval, maximum interval, latency and timeout as consecutive
 * little-endian fields. Values are kept in their raw units and converted to milliseconds only for
 * display.
 */
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class RemoteConnectionParameterRequestEvent : ConnectionEvent
    {
        readonly ushort mMinInterval;
        readonly ushort mMaxInterval;
        readonly ushort mLatency;
        readonly ushort mTimeout;

        public ushort MinInterval
        {
            get { return this.mMinInterval; }
        }

        public ushort MaxInterval
        {
            get { return this.mMaxInterval; }
        }

        public ushort SlaveLatency
        {
            get { return this.mLatency; }
        }

        public ushort SupervisionTimeout
        {
            get { return this.mTimeout; }
        }

        /// <summary>
        /// Creates a new instance of the RemoteConnectionParameterRequestEvent class.
        /// </summary>
        /// <param name="data">The raw data received from the Bluetooth hardware</param>
        /// <param name="offset">The data offset of the event structure</param>
        /// <param name="length">The length of the event structure</param>
        internal RemoteConnectionParameterRequestEvent(byte[] data, int offset, int length)
            : base(BleEventId.RemoteConnectionParameterRequest, BufferAccess.ReadUInt16LittleEndian(data, offset))
        {
            offset += 2;
            // The fields sit at fixed offsets 0, 2, 4 and 6 after the handle, so the payload must
            // hold at least 10 bytes from the start offset.
            mMinInterval = BufferAccess.ReadUInt16LittleEndian(data, offset + 0);
            mMaxInterval = BufferAccess.ReadUInt16LittleEndian(data, offset + 2);
            mLatency = BufferAccess.ReadUInt16LittleEndian(data, offset + 4);
            mTimeout = BufferAccess.ReadUInt16LittleEndian(data, offset + 6);
            offset += 8;
        }

        protected override string GetEventInfo()
        {
            // The intervals are converted with Timeunit.OneMs25 and the timeout with
            // Timeunit.TenMs; latency is a count and is printed unconverted.
            return string.Format("Connection Handle:{0} Interval:{1}ms/{2}ms Latency:{3} Timeout:{4}ms",
                            ConnectionHandle,
                            Utility.TimeunitToMs(MinInterval, Timeunit.OneMs25),
                            Utility.TimeunitToMs(MaxInterval, Timeunit.OneMs25),
                            SlaveLatency,
                            Utility.TimeunitToMs(SupervisionTimeout, Timeunit.TenMs));
        }
    }
}
