using Talralor.BleLibrary.Remote;
using System;
using System.Threading.Tasks;

namespace Talralor.BleLibrary.Extention
{
  /// <summary>
  /// Classes implementing this interface indicate to be an enhanced Bluetooth peripheral.
  /// </summary>
  public interface IEnhancedPeripheral : IManagedPeripheral, IDisposable
  {
    #region Read-only Properties
    /// <summary>
    /// Get the default value of <see cref="ReconnectAfterFailedConnectTimeout"/>
    /// </summary>
    int ReconnectAfterFailedConnectTimeoutDefault { get; }

    /// <summary>
    /// Get the default value of <see cref="ReconnectAfterDisconnectTimeout"/>.
    /// </summary>
    int ReconnectAfterDisconnectTimeoutDefault { get; }

    /// <summary>
    /// Get the default value of <see cref="RssiInterval"/>
    /// </summary>
    int RssiIntervalDefault { get; }

    /// <summary>
    /// Get the <see cref="PeripheralState">state of the peripheral</see>.
    /// </summary>
    PeripheralState State { get; }
    #endregion

    #region Read/Write Properties
    /// <summary>
    /// Get or set the <see cref="PeripheralMode">mode</see> of the peripheral.
    /// </summary>
    PeripheralMode Mode { get; set; }

    /// <summary>
    /// Get or set the timeout in milliseconds after which a connect attempt will be aborted.
    /// </summary>
    int ConnectTimeout { get; set; }

    /// <summary>
    /// Get or set the timeout in milliseconds after which the discover services will be aborted.
    /// </summary>
    int DiscoverServicesTimeout { get; set; }

    /// <summary>
    /// Get or set the timeout in milliseconds after which a disconnect attempt will be aborted.
    /// </summary>
    int DisconnectTimeout { get; set; }

    /// <summary>
    /// Get or set the timeout in milliseconds after which a reconnect attempt will be triggered after a timed out <see cref="DisconnectTimeout">disconnect attempt</see>.
    /// </summary>
    int ReconnectAfterDisconnectTimeout { get; set; }

    /// <summary>
    /// Get or set the timeout in milliseconds after which a reconnect attempt will be triggered after a timed out (<see cref="ConnectTimeout">connect</see> or <see cref="DiscoverServicesTimeout">discover services</see>) attempt.
    /// </summary>
    int ReconnectAfterFailedConnectTimeout { get; set; }

    /// <summary>
    /// Get or set the interval in milliseconds at which the RSSI value will be updated.
    /// </summary>
    int RssiInterval { get; set; }
    #endregion

    #region Events
    /// <summary>
    /// Event called when the <see cref="State"/> of the peripheral changed.
    /// </summary>
    event EventHandler<PeripheralStateChangedEventArgs> StateChanged;

    /// <summary>
    /// Event called when the peripheral was updated.
    /// </summary>
    event EventHandler PeripheralUpdated;

    /// <summary>
    /// Event called when the <see cref="IManagedPeripheral.Name">name</see> of the peripheral changed.
    /// </summary>
    event EventHandler<NameUpdatedEventArgs> NameUpdated;

    /// <summary>
    /// Event called when the <see cref="IManagedPeripheral.Rssi">RSSI value</see> of the peripheral changed.
    /// </summary>
    event EventHandler<RssiUpdatedEventArgs> RssiUpdated;

    /// <summary>
    /// Event called when the <see cref="IManagedPeripheral.IsConnectable"></see> status of the peripheral changed.
    /// </summary>
    event EventHandler<IsConnectableUpdatedEventArgs> IsConnectableUpdated;

    /// <summary>
    /// Event called when an establish (connect and discover services) process for the peripheral was started.
    /// </summary>
    event EventHandler<EstablishStartedEventArgs> EstablishStarted;

    /// <summary>
    /// Event called when an establish (connect and discover services) process for the peripheral succeeded.
    /// </summary>
    event EventHandler<EstablishSucceededEventArgs> EstablishSucceeded;

    /// <summary>
    /// Event called when an establish (connect and discover services) process for the peripheral failed.
    /// </summary>
    event EventHandler<EstablishFailedEventArgs> EstablishFailed;

    /// <summary>
    /// Event called when a teardown (disconnect) process for the peripheral was started.
    /// </summary>
    event EventHandler<TeardownStartedEventArgs> TeardownStarted;

    /// <summary>
    /// Event called when a teardown (disconnect) process for the peripheral succeeded.
    /// </summary>
    event EventHandler<TeardownSucceededEventArgs> TeardownSucceeded;

    /// <summary>
    /// Event called when a teardown (disconnect) process for the peripheral failed.
    /// </summary>
    event EventHandler<TeardownFailedEventArgs> TeardownFailed;

    /// <summary>
    /// Event called when an update (user-defined) process for the peripheral was started.
    /// </summary>
    event EventHandler<UpdateStartedEventArgs> UpdateStarted;

    /// <summary>
    /// Event called when an update (user-defined) process for the peripheral succeeded.
    /// </summary>
    event EventHandler<UpdateSucceededEventArgs> UpdateSucceeded;

    /// <summary>
    /// Event called when an update (user-defined) process for the peripheral failed.
    /// </summary>
    event EventHandler<UpdateFailedEventArgs> UpdateFailed;
    #endregion

    #region Methods
    /// <summary>
    /// Establish a connection to the peripheral.
    /// </summary>
    void Establish();

    /// <summary>
    /// Asynchronously establish a connection to the peripheral.
    /// </summary>
    /// <param name="timeout">The maximum time in milliseconds after which the operation will be aborted.</param>
    Task EstablishAsync(int timeout = 25000);

    /// <summary>
    /// Tear the connection to the peripheral down.
    /// </summary>
    void Teardown();

    /// <summary>
    /// Asynchronously tear the connection to the peripheral down.
    /// </summary>
    /// <param name="timeout">The maximum time in milliseconds after which the operation will be aborted.</param>
    Task TeardownAsync(int timeout = 3000);

    /// <summary>
    /// Update the peripheral with the provided update setup.
    /// </summary>
    /// <param name="updateSetup">The <see cref="UpdateSetup"/> to update the device.</param>
    void Update(UpdateSetup updateSetup);

    /// <summary>
    /// Asynchronously update the peripheral with the provided update setup.
    /// </summary>
    /// <param name="updateSetup">The <see cref="UpdateSetup"/> to update the device.</param>
    /// <param name="timeout">The maximum time in milliseconds after which the operation will be aborted.</param>
    Task UpdateAsync(UpdateSetup updateSetup, int timeout = 60000);
    #endregion
  }
}
