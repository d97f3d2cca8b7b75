/*
 * Holds the four connection parameters of a BLE link: minimum and maximum connection interval,
 * slave latency and supervision timeout, each stored as a 16-bit count of protocol time units.
 * Instances come from defaults, from raw unit values, or from decoding eight bytes of a buffer.
 * Encode writes the same four fields back in the same order. Equality compares all four fields
 * exactly. Check tests whether this range covers another parameter set.
 */
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapConnParams : IEncodable
    {
        public ushort MinInterval { get; set; }
        public ushort MaxInterval { get; set; }
        public ushort SlaveLatency { get; set; }
        public ushort SupervisionTimeout { get; set; }

        /// <summary>
        /// Creates parameters with default values:
        /// Minimum Connection Interval = 15 ms
        /// Maximum Connection Interval = 30 ms
        /// Slave Latency = 0
        /// Supervision Timeout = 1000 ms
        /// </summary>
        public BleGapConnParams()
        {
            // Stores the default as a count of 1.25 ms units; 15 ms corresponds to 12 units and 30
            // ms to 24, which ToString turns back into 15 and 30.
            MinInterval = (ushort)Utility.MsToTimeunit(15, (Talralor.Bluetooth.Core.Timeunit)Timeunit.Unit_1_25ms);
            MaxInterval = (ushort)Utility.MsToTimeunit(30, (Talralor.Bluetooth.Core.Timeunit)Timeunit.Unit_1_25ms);
            SlaveLatency = 0;
            // Supervision timeout counts 10 ms units, so the 1000 ms default corresponds to 100.
            SupervisionTimeout = (ushort)Utility.MsToTimeunit(1000, (Talralor.Bluetooth.Core.Timeunit)Timeunit.Unit_10ms);
        }

        /// <summary>
        /// Creates parameters with the given settings.
        /// </summary>
        /// <param name="minInterval">Minimum Connection Interval (unit is 1.25 ms)</param>
        /// <param name="maxInterval">Maximum Connection Interval (unit is 1.25 ms)</param>
        /// <param name="slaveLatency">Slave Latency</param>
        /// <param name="supervisionTimeout">Supervision Timeout (unit is 10 ms)</param>
        public BleGapConnParams(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout)
        {
            // Arguments are raw unit counts with no range check; the ushort cast keeps only the
            // low 16 bits, so 65536 becomes 0.
            MinInterval = (ushort)minInterval;
            MaxInterval = (ushort)maxInterval;
            SlaveLatency = (ushort)slaveLatency;
            SupervisionTimeout = (ushort)supervisionTimeout;
        }

        public BleGapConnParams(byte[] buffer, ref int offset)
        {
            // Reads four consecutive little-endian 16-bit fields from offset.
            MinInterval = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
            MaxInterval = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
            SlaveLatency = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
            SupervisionTimeout = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 6);
            // Moves the caller's offset past all 8 bytes so parsing of the next structure can
            // continue from there.
            offset = offset + 8;
        }

        public DataBlock Encode()
        {
            // Field order matches the reading constructor, so an encoded block decodes back to
            // equal values.
            return new DataBlock()
            {
                MinInterval,
                MaxInterval,
                SlaveLatency,
                SupervisionTimeout,
            };
        }

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so an instance of a derived class never compares
            // equal.
            if (obj == null || obj.GetType() != typeof(BleGapConnParams))
                return false;

            var other = (BleGapConnParams)obj;

            return this.MinInterval == other.MinInterval &&
                   this.MaxInterval == other.MaxInterval &&
                   this.SlaveLatency == other.SlaveLatency &&
                   this.SupervisionTimeout == other.SupervisionTimeout;
        }

        public override int GetHashCode()
        {
            // Folds the same four fields Equals compares. Example: all zero gives 13*7^4 = 31213.
            // Even with every field at 65535 the total stays far below int overflow.
            var hash = 13;
            hash = (hash*7) + MinInterval;
            hash = (hash*7) + MaxInterval;
            hash = (hash*7) + SlaveLatency;
            hash = (hash*7) + SupervisionTimeout;
            return hash;
        }

        public bool Check(BleGapConnParams compareObject)
        {
            // True when this interval range contains the other's (own minimum no larger, own
            // maximum no smaller) and latency and timeout match exactly. The argument must not be
            // null.
            return (this.MinInterval <= compareObject.MinInterval &&
                    this.MaxInterval >= compareObject.MaxInterval &&
                    this.SlaveLatency == compareObject.SlaveLatency &&
                    this.SupervisionTimeout == compareObject.SupervisionTimeout);
        }

        public override string ToString()
        {
            // Converts units back to milliseconds for display; MinInterval 12 and
            // SupervisionTimeout 100 print as "Min:15ms" and "Timeout:1000ms".
            return string.Format("Min:{0}ms Max:{1}ms Latency:{2} Timeout:{3}ms",
                1.25*MinInterval, 1.25*MaxInterval, this.SlaveLatency, 10*this.SupervisionTimeout);
        }
    }
}
