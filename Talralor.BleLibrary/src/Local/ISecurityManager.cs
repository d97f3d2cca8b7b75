/*
 * Settable local security options such as bonding support, Mitm, Lesc, key size bounds and
 * IoCapabilities, and it is disposable.
 */
using System;

namespace Talralor.BleLibrary.Local
{
  public interface ISecurityManager : IDisposable
  {
    bool BondingSupported { get; set; }
    bool Mitm { get; set; }
    bool Lesc { get; set; }
    int MinKeySize { get; set; }
    int MaxKeySize { get; set; }
    IoCapabilities IoCapabilities { get; set; }
  }
}
