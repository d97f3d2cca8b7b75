using Talralor.Bluetooth.Core;
using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// ConnectionRemoteParameterUpdateRequestEventArgs
    /// </summary>
    public class ConnectionRemoteParameterUpdateRequestEventArgs
    {
        /// <summary>
        /// Min ConnInterval_Max
        /// </summary>
        public UInt16 MinInterval { get; }

        /// <summary>
        /// Max ConnInterval_Max
        /// </summary>
        public UInt16 MaxInterval { get; }

        /// <summary>
        /// ConnSlaveLatency
        /// </summary>
        public UInt16 SlaveLatency { get; }

        /// <summary>
        /// ConnSupervisionTimeout
        /// </summary>
        public UInt16 SupervisionTimeout { get; }

        /// <summary>
        /// Create instance of <see cref="ConnectionRemoteParameterUpdateRequestEventArgs"/>
        /// </summary>
        /// <param name="minInterval">Min ConnInterval_Max</param>
        /// <param name="maxInterval">Max ConnInterval_Max</param>
        /// <param name="slaveLatency">ConnSlaveLatency</param>
        /// <param name="supervisionTimeout">ConnSupervisionTimeout</param>
        public ConnectionRemoteParameterUpdateRequestEventArgs(UInt16 minInterval, UInt16 maxInterval, UInt16 slaveLatency, UInt16 supervisionTimeout)
        {
            // Values are raw counts; intervals use 1.25 ms units and timeout 10 ms units, as
            // ToString shows.
            MinInterval = minInterval;
            MaxInterval = maxInterval;
            SlaveLatency = slaveLatency;
            SupervisionTimeout = supervisionTimeout;
        }

        /// <summary>
        /// Get the readable form of member values.
        /// </summary>
        /// <returns> The readable form member values.</returns>
        public override string ToString()
        {
            // Example: min 6, max 12, timeout 200 prints "Interval:7.5ms/15ms" and
            // "Timeout:2000ms", if TimeunitToMs keeps fractions.
            return string.Format("Interval:{0}ms/{1}ms Latency:{2} Timeout:{3}ms",
                                 Utility.TimeunitToMs(MinInterval, Timeunit.Ms1250),
                                 Utility.TimeunitToMs(MaxInterval, Timeunit.Ms1250),
                                 SlaveLatency,
                                 Utility.TimeunitToMs(SupervisionTimeout, Timeunit.Ms10));
        }
    }
}
