/*
 * Read-only security mode and level of a connection, plus a text description.
 */
namespace Talralor.BleLibrary.Remote
{
  public interface IConnectionSecurity
  {
    byte Mode { get; }
    byte Level { get; }
    string Description { get; }
  }
}
