using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Core;
using System;
using Talralor.Bluetooth.Core.Hci;
using System.Collections.Generic;
using Talralor.Bluetooth.Core.Gap;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// Interface for all bluetooth adapters
    /// </summary>
    public interface IAdapter : IDisposable
    {
        /// <summary>
        /// Gets the local address.
        /// </summary>
        /// <value>
        /// The local address.
        /// </value>
        BluetoothAddress LocalAddress { get; }

        /// <summary>
        /// Gets all current connections.
        /// </summary>
        /// <value>
        /// The connections.
        /// </value>
        ConnectionList Connections { get; }

        /// <summary>
        /// Gets the DeviceDatabase.
        /// </summary>
        /// <value>
        /// The DeviceDatabase.
        /// </value>
        IDeviceDatabase DeviceDatabase { get; }

        /// <summary>
        /// Gets the local supported features.
        /// </summary>
        /// <value>
        /// The local supported features.
        /// </value>
        ILocalSupportedFeatures LocalSupportedFeatures { get; }

        /// <summary>
        /// Gets the maximum length of the data.
        /// </summary>
        /// <value>
        /// The maximum length of the data.
        /// </value>
        IMaximumDataLength MaximumDataLength { get; }

        /// <summary>
        /// Gets the GATT server.
        /// </summary>
        /// <value>
        /// The GATT server.
        /// </value>
        IGatts Gatts { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is advertising.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is advertising; otherwise, <c>false</c>.
        /// </value>
        bool IsAdvertising { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is scanning.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is scanning; otherwise, <c>false</c>.
        /// </value>
        bool IsScanning { get; }

        /// <summary>
        /// Gets or sets the name of the local device.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the appearance.
        /// </summary>
        /// <value>
        /// The appearance.
        /// </value>
        ushort Appearance { get; set; }

        /// <summary>
        /// Gets or sets the peripheral preferred connection parameters.
        /// </summary>
        /// <value>
        /// The peripheral preffered connection parameters.
        /// </value>
        ConnectionParameterRequest PeripheralPreferredConnectionParameters { get; set; }

        /// <summary>
        /// Gets the log object.
        /// </summary>
        /// <value>
        /// The log object.
        /// </value>
        ILog Log { get; }

        /// <summary>
        /// Raised when a advertising device was discovered.
        /// </summary>
        event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>
        /// Raised when a connection was established.
        /// </summary>
        event EventHandler<ConnectedEventArgs> Connected;

        /// <summary>
        /// Raised when a connection was lost.
        /// </summary>
        event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Sets the suggested default data length.
        /// </summary>
        /// <param name="suggestedMaxTxOctets">The suggested maximum tx octets.</param>
        void SetSuggestedDefaultDataLength(int suggestedMaxTxOctets);

        /// <summary>
        /// Sets the advertising parameter.
        /// </summary>
        /// <param name="minInterval">The minimum interval.</param>
        /// <param name="maxInterval">The maximum interval.</param>
        /// <param name="type">The type.</param>
        /// <param name="peerAddress">The peer address.</param>
        void SetAdvertisingParameter(ushort minInterval, ushort maxInterval, AdvertisingType type, BluetoothAddress peerAddress);

        /// <summary>
        /// Sets the advertising data.
        /// </summary>
        /// <param name="advData">The advertisement data.</param>
        /// <param name="srData">The scan response</param>
        void SetAdvertisingData(AdvertiseInfoList advData, AdvertiseInfoList srData);

        /// <summary>
        /// Sets the advertising data.
        /// </summary>
        /// <param name="advData">The advertisement data.</param>
        /// <param name="srData">The scan response</param>
        void SetAdvertisingData(byte[] advData, byte[] srData);

        /// <summary>
        /// Starts the advertising.
        /// </summary>
        void StartAdvertising();

        /// <summary>
        /// Stops the advertising.
        /// </summary>
        void StopAdvertising();

        /// <summary>
        /// Starts the scan.
        /// </summary>
        /// <param name="interval">The interval.</param>
        /// <param name="window">The window.</param>
        /// <param name="active">If true, a scan response will be requested.</param>
        /// <param name="uuidFilter">The UUID filter.</param>
        /// <param name="filterDuplicates">If true, duplicate advertisements are filtered.</param>
        void StartScan(ushort interval = 160, ushort window = 64, bool active = true, IList<Uuid> uuidFilter = null, bool filterDuplicates = false);

        /// <summary>
        /// Stops the scan.
        /// </summary>
        void StopScan();

        /// <summary>
        /// Creates a new connection.
        /// </summary>
        /// <param name="address">The device address.</param>
        /// <param name="scanInterval">The scan interval.</param>
        /// <param name="scanWindow">The scan window.</param>
        /// <param name="minInterval">The minimum interval.</param>
        /// <param name="maxInterval">The maximum interval.</param>
        /// <param name="slaveLatency">The slave latency.</param>
        /// <param name="supervisionTimeout">The supervision timeout.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        /// <param name="acknowledge">If True, the connection is acknowledged (LE Meta Event - Connection Complete).</param>
        /// <param name="retries">The retries.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>
        /// Returns a new connection
        /// </returns>
        /// <exception cref="ConnectionException">A connection is already being created.</exception>
        /// <exception cref="ConnectionTimeout">Failed to create the connection.</exception>
        IConnection Connect(BluetoothAddress address, ushort scanInterval, ushort scanWindow, ushort minInterval, ushort maxInterval, ushort slaveLatency, ushort supervisionTimeout, int timeout = 5000, bool acknowledge = true, int retries = 2, CancellationToken cancellationToken = default);

        /// <summary>
        /// Async task that create a new connection.
        /// </summary>
        /// <param name="address">The device address.</param>
        /// <param name="scanInterval">The scan interval.</param>
        /// <param name="scanWindow">The scan window.</param>
        /// <param name="minInterval">The minimum interval.</param>
        /// <param name="maxInterval">The maximum interval.</param>
        /// <param name="slaveLatency">The slave latency.</param>
        /// <param name="supervisionTimeout">The supervision timeout.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        /// <param name="acknowledge">If True, the connection is acknowledged (LE Meta Event - Connection Complete).</param>
        /// <param name="retries">The retries.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>
        /// Returns a new connection
        /// </returns>
        /// <exception cref="ConnectionException">A connection is already being created.</exception>
        /// <exception cref="ConnectionTimeout">Failed to create the connection.</exception>
        Task<IConnection> ConnectAsync(BluetoothAddress address, ushort scanInterval, ushort scanWindow, ushort minInterval, ushort maxInterval, ushort slaveLatency, ushort supervisionTimeout, int timeout = 5000, bool acknowledge = true, int retries = 2, CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnects the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        void Disconnect(IConnection connection, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnects the specified connection.
        /// </summary>
        /// <param name="connectionHandle">The connection handle.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <exception cref="ArgumentException">The connection does not exist.</exception>
        void Disconnect(ushort connectionHandle, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default);

        /// <summary>
        /// Async task that disconnects the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task DisconnectAsync(IConnection connection, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default);

        /// <summary>
        /// Async task that disconnects the specified connection.
        /// </summary>
        /// <param name="connectionHandle">The connection handle.</param>
        /// <param name="reason">The reason.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task DisconnectAsync(ushort connectionHandle, HciErrorCode reason = HciErrorCode.RemoteUserTerminatedConnection, CancellationToken cancellationToken = default);
    }
}
