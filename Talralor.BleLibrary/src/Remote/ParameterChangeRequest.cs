using System;
using System.Linq;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Definition of a parameter change request parameter.
    /// </summary>
    public class ParameterChangeRequest
    {
        private readonly byte _identifier;
        private readonly int _minInterval;
        private readonly int _maxInterval;
        private readonly int _slaveLatency;
        private readonly int _supervisionTimeout;

        /// <summary>
        /// Get parameter change request identifier
        /// </summary>
        public byte Identifier
        {
            get { return _identifier; }
        }

        /// <summary>
        /// Get Minimum Interval. Value 0x0006 to 0x0C80. Time = N * 1.25 ms. Time Range: 7.5 ms to 4000 ms.
        /// </summary>
        public int MinInterval
        {
            get { return _minInterval; }
        }

        /// <summary>
        ///  Get Maximum Interval. Value 0x0006 to 0x0C80. Time = N * 1.25 ms. Time Range: 7.5 ms to 4000 ms.
        /// </summary>
        public int MaxInterval
        {
            get { return _maxInterval; }
        }

        /// <summary>
        ///  Get Slave Latency. Value 0x0000 to 0x01F3
        /// </summary>
        public int SlaveLatency
        {
            get { return _slaveLatency; }
        }

        /// <summary>
        /// Get Supervision Timeout. Value 0x000A to 0x0C80. Time = N * 10 ms. Time Range: 100 ms to 32 s.
        /// </summary>
        public int SupervisionTimeout
        {
            get { return _supervisionTimeout; }
        }

        /// <summary>
        /// Description of a parameter change request parameter.
        /// </summary>
        /// <param name="identifier">Parameter change request identifier</param>
        /// <param name="minInterval">Minimum Interval. Value 0x0006 to 0x0C80. Time = N * 1.25 ms. Time Range: 7.5 ms to 4000 ms.</param>
        /// <param name="maxInterval">Maximum Interval. Value 0x0006 to 0x0C80. Time = N * 1.25 ms. Time Range: 7.5 ms to 4000 ms.</param>
        /// <param name="slaveLatency">Slave Latency. Value 0x0000 to 0x01F3</param>
        /// <param name="supervisionTimeout">Supervision Timeout. Value 0x000A to 0x0C80. Time = N * 10 ms. Time Range: 100 ms to 32 s.</param>
        public ParameterChangeRequest(byte identifier, int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout)
        {
            // No range checks. The documented ranges are not enforced anywhere in this class.
            _identifier = identifier;
            _minInterval = minInterval;
            _maxInterval = maxInterval;
            _slaveLatency = slaveLatency;
            _supervisionTimeout = supervisionTimeout;
        }

        /// <summary>
        /// Description of a parameter change request parameter.
        /// </summary>
        /// <param name="minInterval">Minimum Interval. Value 0x0006 to 0x0C80. Time = N * 1.25 ms. Time Range: 7.5 ms to 4000 ms.</param>
        /// <param name="maxInterval">Maximum Interval. Value 0x0006 to 0x0C80. Time = N * 1.25 ms. Time Range: 7.5 ms to 4000 ms.</param>
        /// <param name="slaveLatency">Slave Latency. Value 0x0000 to 0x01F3</param>
        /// <param name="supervisionTimeout">Supervision Timeout. Value 0x000A to 0x0C80. Time = N * 10 ms. Time Range: 100 ms to 32 s.</param>
        public ParameterChangeRequest(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout)
        {
            // Identifier 0 is used when the request carries no identifier.
            _identifier = 0;
            _minInterval = minInterval;
            _maxInterval = maxInterval;
            _slaveLatency = slaveLatency;
            _supervisionTimeout = supervisionTimeout;
        }

        /// <summary>
        /// Compares parameter change request for equality.
        /// </summary>
        /// <param name="obj">The parameter set to compare.</param>
        /// <returns>True if the parameter change request is equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            var paramChSet = obj as ParameterChangeRequest;
            if (paramChSet == null)
                return false;
            // Identifier is left out on purpose, so requests that differ only in identifier are
            // equal. GetHashCode also leaves it out, which keeps the two consistent.
            if (paramChSet.MinInterval != MinInterval || paramChSet.MaxInterval != MaxInterval ||
                paramChSet.SlaveLatency != SlaveLatency || paramChSet.SupervisionTimeout != SupervisionTimeout)
                return false;
            return true;
        }

        /// <summary>
        /// Calculates a hashcode based on the parameter change request members.
        /// </summary>
        /// <returns>The calculated hash code.</returns>
        public override int GetHashCode()
        {
            // Example: 6, 6, 0 and 10 give ((((91 + 6) * 7 + 6) * 7 + 0) * 7 + 10) = 33575.
            return (((((13 * 7) + MinInterval) * 7 + MaxInterval) * 7 + SlaveLatency) * 7 + SupervisionTimeout);
        }

        /// <summary>
        /// String representation of the parameter change request.
        /// Scaling of the values of MinInterval, MaxInterval and SupervisionTimeout from the Core System package [Vol 2, Part E] Section 7.8.18 
        /// </summary>
        public override string ToString()
        {
            // Units are converted for display only. Example: interval 6 becomes 7.5ms, and timeout
            // 10 becomes 100ms.
            return string.Format("Min:{0}ms Max:{1}ms Latency:{2} Timeout:{3}ms", 1.25f * MinInterval, 1.25f * MaxInterval, SlaveLatency, 10 * SupervisionTimeout);
        }
    }
}
