namespace Talralor.BleLibrary.Remote
{
    public class ConnectionParameter : IConnectionParameter
    {
        private ushort interval;//Interval
        private ushort slaveLatency;//Slave latency
        private ushort supervisionTimeout;//Supervision timeout

        public ushort Interval { get { return interval; } set { interval = value; } }
        public ushort SlaveLatency { get { return slaveLatency; } set { slaveLatency = value; } }
        public ushort SupervisionTimeout { get { return supervisionTimeout; } set { supervisionTimeout = value; } }

        /// <summary>
        /// Values are stored exactly as given, with no range check, and setting them in a different
        /// order has no effect because no setter reads another field.
        /// </summary>
        public ConnectionParameter(ushort interval, ushort slaveLatency, ushort supervisionTimeout)
        {
            Interval = interval;
            SupervisionTimeout = supervisionTimeout;
            SlaveLatency = slaveLatency;
        }
    }
}
