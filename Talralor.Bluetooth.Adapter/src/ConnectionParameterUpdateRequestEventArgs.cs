using Talralor.Bluetooth.Core;
using System;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   ConnectionParameterUpdateRequestEventArgs
    /// </summary>
    public class ConnectionParameterUpdateRequestEventArgs
    {
        /// <summary>
        /// Identifier
        /// </summary>
        public byte Identifier { get; }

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
        /// Constructor for creating instance of <see cref="ConnectionParameterUpdateRequestEventArgs"/>
        /// </summary>
        /// <param name="identifier">Identifier</param>
        /// <param name="minInterval">Min ConnInterval_Max</param>
        /// <param name="maxInterval">Max ConnInterval_Max</param>
        /// <param name="slaveLatency">ConnSlaveLatency</param>
        /// <param name="supervisionTimeout">ConnSupervisionTimeout</param>
        public ConnectionParameterUpdateRequestEventArgs(byte identifier, UInt16 minInterval, UInt16 maxInterval, UInt16 slaveLatency, UInt16 supervisionTimeout)
        {
            // Identifier is kept so a reply can be matched to this request; the other values are
            // raw unit counts.
            Identifier = identifier;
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
            // Both intervals are always printed, even when equal, unlike
            // ConnectionParameterRequest; e.g. 24 and 24 give "30ms/30ms".
            return string.Format("Interval:{0}ms/{1}ms Latency:{2} Timeout:{3}ms",
                                 Utility.TimeunitToMs(MinInterval, Timeunit.Ms1250),
                                 Utility.TimeunitToMs(MaxInterval, Timeunit.Ms1250),
                                 SlaveLatency,
                                 Utility.TimeunitToMs(SupervisionTimeout, Timeunit.Ms10));
        }
    }
}
