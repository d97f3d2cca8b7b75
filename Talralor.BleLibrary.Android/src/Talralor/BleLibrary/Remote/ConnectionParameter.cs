namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Holds the three connection timing values as given; the constructor stores them without
    /// checking range or consistency.
    /// </summary>
    public class ConnectionParameter : IConnectionParameter
    {
        public ushort Interval { get; set; }

        public ushort SlaveLatency { get; set; }

        public ushort SupervisionTimeout { get; set; }

        public ConnectionParameter(ushort interval, ushort slaveLatency, ushort supervisionTimeout)
        {
            this.Interval = interval;
            this.SlaveLatency = slaveLatency;
            this.SupervisionTimeout = supervisionTimeout;
        }
    }
}
