using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ComLib.DataPoint;
using ComLib.EventStorage;
using Weltavia.OTA.Library;

namespace ComLib
{
    /// <summary>
    /// Represents a Weltavia Product which is accessible via Bluetooth Low Energy.
    /// Weltavia products combines data points (see <see cref="DataPointDefinitionList"/>) and event storages  (see <see cref="EventStorageList"/>).
    /// </summary>
    public interface IBleProduct
    {
        #region [Public Properties]

        /// <summary>
        /// Product name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Product's BLE UUID. It can be used to discover a device via <see cref="IBleProductManager.StartScan"/>.
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// Advertised Device Series.
        /// </summary>
        byte DeviceSeries { get; }
        
        /// <summary>
        /// Advertised Device Variant.
        /// </summary>
        byte DeviceVariant { get; }
        
        /// <summary>
        /// Advertised Device Number.
        /// </summary>
        int DeviceNumber { get; }
        
        /// <summary>
        /// Unique device ID (available if <see cref="IBleProduct.Flags"/> contains <see cref="AdvertisingFlags.UniqueId"/>.
        /// </summary>
        uint? DeviceUniqueId { get; }

        /// <summary>
        /// Current advertising flags.
        /// </summary>
        AdvertisingFlags Flags { get; }

        /// <summary>
        /// Advertised Sensor state.
        /// </summary>
        byte SensorState { get; }

        /// <summary>
        /// Current RSSI value (updated during BLE scan.
        /// </summary>
        int Rssi { get; }

        /// <summary>
        /// True, if device is in recovery mode
        /// </summary>
        bool IsInRecoveryMode { get; }
        
        /// <summary>
        /// Indicates the BLE connection state.
        /// </summary>
        ConnectionState ConnectionState { get; }
        
        /// <summary>
        /// Collection of read-only data point definitions.
        /// </summary>
        IList<IDataPointDefinition> DataPointDefinitionList { get; }
        
        /// <summary>
        /// Collection of read-only event storage.
        /// </summary>
        IList<IEventStorage> EventStorageList { get; }

        #endregion

        #region [Connection Methods]

        /// <summary>
        /// Start connection procedure.
        /// </summary>
        Task EstablishAsync(CancellationToken token = new CancellationToken());

        /// <summary>
        /// Start connection procedure.
        /// </summary>
        void Establish(CancellationToken token = new CancellationToken());

        /// <summary>
        /// Connect procedure.
        /// </summary>
        Task TeardownAsync(CancellationToken token = new CancellationToken());

        /// <summary>
        /// Teardown procedure.
        /// </summary>
        void Teardown(CancellationToken token = new CancellationToken());
        
        #endregion

        #region [Read/Write Data Points]

        /// <summary>
        /// Reads a collection of Data points which is indicated by <paramref name="parameterIdList"/>.
        /// </summary>
        /// <param name="parameterIdList">List of data point addresses to read.</param>
        /// <param name="token">Cancellation token.</param>
        Task<IList<IDataPoint>> ReadAsync(IList<DataPointAddress> parameterIdList, CancellationToken token = new CancellationToken());
        
        /// <summary>
        /// Reads a collection of Data points which is indicated by <paramref name="parameterIdList"/>.
        /// </summary>
        /// <param name="parameterIdList">List of data point addresses to read.</param>
        /// <param name="token">Cancellation token.</param>
        IList<IDataPoint> Read(IList<DataPointAddress> parameterIdList, CancellationToken token = new CancellationToken());

        /// <summary>
        /// Writes a collection of Data points which is indicated by <paramref name="parameterList"/>.
        /// </summary>
        /// <param name="parameterList">List of data points to write.</param>
        /// <param name="token">Cancellation token.</param>
        Task WriteAsync(IList<IDataPoint> parameterList, CancellationToken token = new CancellationToken());
        
        /// <summary>
        /// Writes a collection of Data points which is indicated by <paramref name="parameterList"/>.
        /// </summary>
        /// <param name="parameterList">List of data points to write.</param>
        /// <param name="token">Cancellation token.</param>
        void Write(IList<IDataPoint> parameterList, CancellationToken token = new CancellationToken());

        /// <summary>
        /// Enable DataPoint notifications indicated by <paramref name="parameterList"/>.
        /// </summary>
        /// <param name="parameterList">List of data point addresses.</param>
        /// <param name="token">Cancellation token.</param>
        Task EnableParameterNotificationAsync(IList<DataPointAddress> parameterList, CancellationToken token = new CancellationToken());
        
        /// <summary>
        /// Enable DataPoint notifications indicated by <paramref name="parameterList"/>.
        /// </summary>
        /// <param name="parameterList">List of data point addresses.</param>
        /// <param name="token">Cancellation token.</param>
        void EnableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = new CancellationToken());

        /// <summary>
        /// Disable DataPoint notifications indicated by <paramref name="parameterList"/>.
        /// </summary>
        /// <param name="parameterList">List of data point addresses.</param>
        /// <param name="token">Cancellation token.</param>
        Task DisableParameterNotificationAsync(IList<DataPointAddress> parameterList, CancellationToken token = new CancellationToken());

        /// <summary>
        /// Disable DataPoint notifications indicated by <paramref name="parameterList"/>.
        /// </summary>
        /// <param name="parameterList">List of data point addresses.</param>
        /// <param name="token">Cancellation token.</param>
        void DisableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = new CancellationToken());

        /// <summary>
        /// Send unlock command to a device.
        /// </summary>
        /// <param name="token"></param>
        Task UnlockAsync(CancellationToken token = new CancellationToken());
        
        /// <summary>
        /// Send unlock command to a device.
        /// </summary>
        /// <param name="token"></param>
        void Unlock(CancellationToken token = new CancellationToken());
        #endregion
        #region [Update]

        /// <summary>
        /// Performs the update of the device
        /// </summary>
        /// <param name="file">OtaFile</param>
        /// <param name="options">OptaOptions</param>
        /// <param name="token">Cancellation token.</param>
        Task UpdateAsync(OtaFile file, OtaOptions options, CancellationToken token = new CancellationToken());
        #endregion

        #region [Events]

        /// <summary>
        /// Raised on <see cref="ConnectionState"/> changed.
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        
        /// <summary>
        /// Raised when RSSI value is updated due to BLE advertising packet contents.
        /// </summary>
        event EventHandler<RssiUpdatedEventArgs> RssiUpdated;

        /// <summary>
        /// Raised on <see cref="IBleProduct.SensorState"/> changed.
        /// </summary>
        event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;

        /// <summary>
        /// Raised on <see cref="IBleProduct.Flags"/> changed.
        /// </summary>
        event EventHandler<AdvertisingFlagsChangedEventArgs> AdvertisingFlagsChanged;

        /// <summary>
        /// Raised on notification of one or multiple <see cref="IDataPoint"/> changes.
        /// </summary>
        event EventHandler<ParameterChangedEventArgs> ParameterChanged;

        /// <summary>
        /// Ota progress
        /// </summary>
        event EventHandler<OtaProgressEventArgs> OtaProgress;

        /// <summary>
        /// OTA completed
        /// </summary>
        event EventHandler<OtaCompletedEventArgs> OtaCompleted;

        #endregion
    }
}
