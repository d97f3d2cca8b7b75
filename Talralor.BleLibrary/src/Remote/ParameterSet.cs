using System;
using System.Linq;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Definition of a parameter set (connection interval, latency and timeout).
    /// </summary>
    public class ParameterSet
    {
        private readonly int _interval;
        private readonly int _slaveLatency;
        private readonly int _supervisionTimeout;

        /// <summary>
        /// Get the connection interval. Value in 1.25 ms increments in the range [ 7.5 .. 4000 ] ms. 
        /// </summary>
        public int Interval
        {
            get { return _interval; }
        }

        /// <summary>
        /// Get the slave latency. Value in the range [ 0 .. 499 ]
        /// 
        /// </summary>
        public int SlaveLatency
        {
            get { return _slaveLatency; }
        }

        /// <summary>
        /// Get the supervision timeout. Value in 10 ms increments in the range [ 100 .. 32000 ] ms. 
        /// </summary>
        public int SupervisionTimeout
        {
            get { return _supervisionTimeout; }
        }

        /// <summary>
        /// Description of a parameter set (connection interval, latency and timeout).
        /// </summary>
        /// <param name="interval">Connection interval. Value in 1.25 ms increments in the range [ 7.5 .. 4000 ] ms. </param>
        /// <param name="slaveLatency">Slave latency. Value in the range [ 0 .. 499 ] </param>
        /// <param name="supervisionTimeout">Supervision timeout. Value in 10 ms increments in the range [ 100 .. 32000 ] .</param>
        public ParameterSet(int interval, int slaveLatency, int supervisionTimeout)
        {
            // Raw units are stored: interval in 1.25 ms steps and timeout in 10 ms steps. The
            // ranges are not checked.
            _interval = interval;
            _slaveLatency = slaveLatency;
            _supervisionTimeout = supervisionTimeout;
        }

        /// <summary>
        /// Compares parameter set for equality.
        /// </summary>
        /// <param name="obj">The parameter set to compare.</param>
        /// <returns>True if the parameter set is equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            var paramSet = obj as ParameterSet;
            if (paramSet == null)
                return false;
            if (paramSet.Interval != Interval || paramSet.SlaveLatency != SlaveLatency || paramSet.SupervisionTimeout != SupervisionTimeout)
                return false;
            return true;
        }

        /// <summary>
        /// Calculates a hashcode based on the parameter set members.
        /// </summary>
        /// <returns>The calculated hash code.</returns>
        public override int GetHashCode()
        {
            // Example: 24, 0 and 400 give ((91 + 24) * 7 + 0) * 7 + 400 = 6035.
            return ((((13 * 7) + Interval) * 7 + SlaveLatency) * 7 + SupervisionTimeout);
        }

        /// <summary>
        /// String representation of the parameter set.
        /// Scaling of the values of MinInterval, MaxInterval and SupervisionTimeout from the Core System package [Vol 2, Part E] Section 7.8.18
        /// </summary>
        public override string ToString()
        {
            // Example: interval 24 is shown as 30ms, and timeout 400 as 4000ms.
            return string.Format("Interval:{0}ms Latency:{1} Timeout:{2}ms", 1.25f * Interval, SlaveLatency, 10 * SupervisionTimeout);
        }
    }
}
