using System;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extention
{
  /// <summary>
  /// Classes implementing this interface indicate to be a managed Bluetooth peripheral.
  /// </summary>
  public interface IManagedPeripheral : IDisposable
  {
    #region Read & Write Properties
    /// <summary>
    /// Get or set the underlying peripheral.
    /// </summary>
    IPeripheral Peripheral { get; set; }

    /// <summary>
    /// Get the UUID of the peripheral.
    /// </summary>
    Uuid Uuid { get; }

    /// <summary>
    /// Get or set the name of the peripheral.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Get or set the RSSI value of the peripheral.
    /// </summary>
    int Rssi { get; set; }

    /// <summary>
    /// Get or set a boolean value that indicates if the peripheral is connectable.
    /// </summary>
    bool IsConnectable { get; set; }

    /// <summary>
    /// Get or set the date and time when the peripheral was last seen.
    /// </summary>
    DateTime LastSeen { get; set; }
    #endregion

    #region Read-only Properties
    /// <summary>
    /// Get a boolean value that indicates whether this instance has been disposed.
    /// </summary>
    bool IsDisposed { get; }
    #endregion
  }
}
