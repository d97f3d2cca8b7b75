/*
 * Holds a connection's interval, slave latency and supervision timeout as 16-bit values; all three
 * stay writable after construction.
 */
namespace Talralor.BleLibrary.Remote
{
    public class ConnectionParameter : IConnectionParameter
    {
        public ConnectionParameter(ushort interval, ushort slaveLatency, ushort supervisionTimeout)
        {
            Interval = interval;
            SlaveLatency = slaveLatency;
            SupervisionTimeout = supervisionTimeout;
        }
        public ushort Interval { get; set; }
        public ushort SlaveLatency { get; set; }
        public ushort SupervisionTimeout { get; set; }
    }
}
