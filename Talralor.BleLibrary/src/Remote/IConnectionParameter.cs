/*
 * Read-only view of a connection's interval, slave latency and supervision timeout values.
 */
namespace Talralor.BleLibrary.Remote
{
  public interface IConnectionParameter
  {
    ushort Interval { get; }
    ushort SlaveLatency { get; }
    ushort SupervisionTimeout { get; }
  }
}
