using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Connection parameter
    /// </summary>
    public class ConnectionParameter
    {
        /// <summary>
        /// ConnInterval
        /// </summary>
        public UInt16 Interval { get; }

        /// <summary>
        /// ConnSlaveLatency
        /// </summary>
        public UInt16 SlaveLatency { get; }

        /// <summary>
        /// ConnSupervisionTimeout
        /// </summary>
        public UInt16 SupervisionTimeout { get; }

        /// <summary>
        /// Constructor for creating instance of <see cref="ConnectionParameter"/>
        /// </summary>
        /// <param name="interval">ConnInterval</param>
        /// <param name="slaveLatency">ConnSlaveLatency</param>
        /// <param name="supervisionTimeout">ConnSupervisionTimeout</param>
        public ConnectionParameter(UInt16 interval, UInt16 slaveLatency, UInt16 supervisionTimeout)
        {
            // Raw counts are stored: Interval in 1.25 ms units and SupervisionTimeout in 10 ms
            // units, as ToString converts them.
            Interval = interval;
            SlaveLatency = slaveLatency;
            SupervisionTimeout = supervisionTimeout;
        }

        /// <summary>
        ///    Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise,false.</returns>
        public override bool Equals(object obj)
        {
            ConnectionParameter connectionParameter = obj as ConnectionParameter;
            if (connectionParameter == null)
            {
                return false;
            }

            // Equal only when all three raw values match, so two intervals that print the same ms
            // but differ in units count as different.
            if (connectionParameter.Interval != Interval ||
                connectionParameter.SlaveLatency != SlaveLatency ||
                connectionParameter.SupervisionTimeout != SupervisionTimeout)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///    Serves as a hash function for a particular type.
        /// </summary>
        /// <returns> A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // A 7-based mix of the three fields, e.g. interval 6, latency 0, timeout 100 gives
            // ((91+6)*7+0)*7+100 = 4853; equal objects share it.
            return ((13 * 7 + Interval) * 7 + SlaveLatency) * 7 + SupervisionTimeout;
        }

        /// <summary>
        /// Get the readable form of member values.
        /// </summary>
        /// <returns> The readable form member values.</returns>
        public override string ToString()
        {
            // Interval is shown in 1.25 ms units and timeout in 10 ms units, e.g. 24 gives 30 ms
            // and 100 gives 1000 ms; latency is a plain count.
            return string.Format("Interval:{0}ms Latency:{1} Timeout:{2}ms",
                                 Utility.TimeunitToMs(Interval, Timeunit.Ms1250),
                                 SlaveLatency,
                                 Utility.TimeunitToMs(SupervisionTimeout, Timeunit.Ms10));
        }
    }
}
