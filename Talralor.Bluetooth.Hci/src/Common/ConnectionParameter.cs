using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Common
{
    public class ConnectionParameter
    {
        // Fields:
        private readonly ushort interval;
        private readonly ushort slaveLatency;
        private readonly ushort supervisionTimeout;

        // Properties:

        /// <summary>
        /// Connection interval used on this connection.
        /// Range: 0x0006 to 0x0C80
        /// Time = N * 1.25 ms
        /// </summary>
        public ushort Interval { get { return interval; } }

        /// <summary>
        /// Slave latency for the connection in number of connection events
        /// Range: 0x0000 to 0x01F3
        /// </summary>
        public ushort SlaveLatency { get { return slaveLatency; } }

        /// <summary>
        /// Connection supervision timeout multiplier
        /// Range: 0x000A to 0x0C80
        /// Time = N * 10 ms
        /// </summary>
        public ushort SupervisionTimeout { get { return supervisionTimeout; } }

        /// <summary>
        /// Defaults are 30 ms and 1000 ms, converted to 1.25 ms and 10 ms units, which gives 24 and
        /// 100 with no latency.
        /// </summary>
        public ConnectionParameter()
        {
            interval = (ushort)Utility.MsToTimeunit(30, Timeunit.OneTo1250us);
            slaveLatency = 0;
            supervisionTimeout = (ushort)Utility.MsToTimeunit(1000, Timeunit.TenTo10000us);
        }

        /// <summary>
        /// Each value is cast to ushort without a range check, so 70000 becomes 4464.
        /// </summary>
        public ConnectionParameter(int interval, int slaveLatency, int supervisionTimeout)
        {
            this.interval = (ushort)interval;
            this.slaveLatency = (ushort)slaveLatency;
            this.supervisionTimeout = (ushort)supervisionTimeout;
        }


        public override bool Equals(Object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || (obj.GetType() != typeof(ConnectionParameter)))
            {
                return false;
            }
            ConnectionParameter other = (ConnectionParameter)obj;
            return (Interval == other.Interval)
                && (SlaveLatency == other.SlaveLatency)
                && (SupervisionTimeout == other.SupervisionTimeout);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the multiply-add wrap around instead of throwing.
            unchecked
            {
                var hash = 13;
                hash = (hash * 7) + Interval;
                hash = (hash * 7) + SlaveLatency;
                hash = (hash * 7) + SupervisionTimeout;
                return hash;
            }
        }

        public override String ToString()
        {
            // Converts units back to ms, so an interval of 24 and a timeout of 100 print as 30ms
            // and 1000ms.
            return String.Format("Interval:{0}ms Latency:{1} Timeout:{2}ms", 1.250 * Interval, SlaveLatency, 10 * SupervisionTimeout);
        }
    }
}
