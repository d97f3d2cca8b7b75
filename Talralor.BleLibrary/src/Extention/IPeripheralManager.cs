using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extention
{
  /// <summary>
  /// Keeps the set of known peripherals, scans for new ones and reports adapter changes.
  /// </summary>
  public interface IPeripheralManager<TPeripheral> : IDisposable where TPeripheral : IManagedPeripheral
  {
    #region Read-only Properties
    /// <summary>
    /// Get a boolean value that indicates if the manager is scanning.
    /// </summary>
    bool IsScanning { get; }

    /// <summary>
    /// Get a boolean value that indicates wether the <see cref="IBluetoothAdapter"/> is disabled.
    /// </summary>
    bool IsBluetoothDisabled { get; }

    /// <summary>
    /// Get a boolean value that indicates wether the <see cref="IBluetoothAdapter"/> is enabled.
    /// </summary>
    bool IsBluetoothEnabled { get; }

    /// <summary>
    /// Get an enumerable of all currently known <see cref="TPeripheral"/>.
    /// </summary>
    IEnumerable<TPeripheral> Peripherals { get; }

    /// <summary>
    /// Get a boolean value that indicates wether this instance has been disposed.
    /// </summary>
    bool IsDisposed { get; }
    #endregion

    #region Properties
    /// <summary>
    /// Get or set an array of <see cref="Uuid">Uuids</see> the manager should filter for.
    /// </summary>
    Uuid[] UuidFilter { get; set; }

    /// <summary>
    /// Get or set the time in milliseconds a <see cref="TPeripheral"/> can be invisible before it will be removed from <c>Peripherals</c>.
    /// </summary>
    int PeripheralInvisibleTimeout { get; set; }

    /// <summary>
    /// Get or set a boolean value that indicates wether disposed <see cref="TPeripheral"/> should be removed from <c>Peripherals</c>.
    /// </summary>
    bool DisposePeripheralOnRemove { get; set; }

    /// <summary>
    /// Get or set a boolean value that indicates wether the <see cref="TPeripheral"/> should update it's name by it's AdvertisingData.
    /// </summary>
    bool UpdateNameByAdvertisedData { get; set; }
    #endregion

    #region Events
    /// <summary>
    /// Event called when a new <see cref="TPeripheral"/> has been added.
    /// </summary>
    event EventHandler<PeripheralAddedEventArgs<TPeripheral>> PeripheralAdded;

    /// <summary>
    /// Event called when a <see cref="TPeripheral"/> has been removed.
    /// </summary>
    event EventHandler<PeripheralRemovedEventArgs<TPeripheral>> PeripheralRemoved;

    /// <summary>
    /// Event called when the bluetooth adapter has been disabled.
    /// </summary>
    event EventHandler BluetoothDisabled;

    /// <summary>
    /// Event called when the bluetooth adapter has been enabled.
    /// </summary>
    event EventHandler BluetoothEnabled;
    #endregion

    #region Methods
    /// <summary>
    /// Removes every known peripheral from Peripherals.
    /// </summary>
    Task ClearAsync();
    /// <summary>
    /// Adds a peripheral to Peripherals; PeripheralAdded reports the addition.
    /// </summary>
    Task AddAsync(TPeripheral peripheral);
    /// <summary>
    /// Removes one peripheral; PeripheralRemoved reports the removal.
    /// </summary>
    Task RemoveAsync(TPeripheral peripheral);
    /// <summary>
    /// Removes a batch of peripherals in one call.
    /// </summary>
    Task RemoveAsync(IEnumerable<TPeripheral> peripheralsToRemove);
    /// <summary>
    /// Looks up a known peripheral by its Uuid.
    /// </summary>
    TPeripheral Find(Uuid uuid);
    /// <summary>
    /// Starts scanning; IsScanning reports whether a scan runs.
    /// </summary>
    void StartScan();
    /// <summary>
    /// Stops a running scan.
    /// </summary>
    void StopScan();
    #endregion
  }
}
