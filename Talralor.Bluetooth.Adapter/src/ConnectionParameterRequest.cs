using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Connection parameter request
    /// </summary>
    public class ConnectionParameterRequest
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
        /// Constructor for creating instance of <see cref="ConnectionParameterRequest"/>
        /// </summary>
        /// <param name="minInterval">Min ConnInterval_Max</param>
        /// <param name="maxInterval">Max ConnInterval_Max</param>
        /// <param name="slaveLatency">ConnSlaveLatency</param>
        /// <param name="supervisionTimeout">ConnSupervisionTimeout</param>
        public ConnectionParameterRequest(UInt16 minInterval, UInt16 maxInterval, UInt16 slaveLatency , UInt16 supervisionTimeout)
        {
            // Min and max are stored as given; nothing here ensures MinInterval is not above
            // MaxInterval.
            MinInterval = minInterval;
            MaxInterval = maxInterval;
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
            ConnectionParameterRequest connectionParameterRequest = obj as ConnectionParameterRequest;
            if (connectionParameterRequest == null)
            {
                return false;
            }

            // All four raw fields must match; an object of another type, including
            // ConnectionParameter, is never equal.
            if (connectionParameterRequest.MinInterval != MinInterval  ||
                connectionParameterRequest.MaxInterval != MaxInterval ||
                connectionParameterRequest.SlaveLatency != SlaveLatency ||
                connectionParameterRequest.SupervisionTimeout != SupervisionTimeout)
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
            // The same 7-based mix as ConnectionParameter with one more field, so objects equal
            // under Equals give the same hash.
            return (((13 * 7 + MinInterval) * 7 + MaxInterval) * 7 + SlaveLatency) * 7 + SupervisionTimeout;
        }

        /// <summary>
        /// Get the readable form of member values.
        /// </summary>
        /// <returns> The readable form member values.</returns>
        public override string ToString()
        {
            // When min and max match, a single interval is printed so the text reads like a
            // ConnectionParameter.
            if (MinInterval != MaxInterval)
            {
                // Both intervals use 1.25 ms units, e.g. 24/40 gives 30ms/50ms; the timeout uses
                // 10 ms units.
                return string.Format("Interval:{0}ms/{1}ms Latency:{2} Timeout:{3}ms",
                                     Utility.TimeunitToMs(MinInterval, Timeunit.Ms1250),
                                     Utility.TimeunitToMs(MaxInterval, Timeunit.Ms1250),
                                     SlaveLatency,
                                     Utility.TimeunitToMs(SupervisionTimeout, Timeunit.Ms10));
            }
            else
            {
                return string.Format("Interval:{0}ms Latency:{1} Timeout:{2}ms",
                                     Utility.TimeunitToMs(MinInterval, Timeunit.Ms1250),
                                     SlaveLatency,
                                     Utility.TimeunitToMs(SupervisionTimeout, Timeunit.Ms10));
            }
        }

    }
}
