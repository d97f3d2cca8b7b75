using System;
using System.Threading;
using System.Threading.Tasks;
using ComLib;
using Geberit.OTA.Library;
using Home.Core.Models;
using Home.Core.Models.FirmwareUpdate;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// Core service component for firmware updates. 
    /// </summary>
    public interface IFirmwareUpdateService
    {
        /// <summary>
        /// Determines whether an update is available for this device.
        /// </summary>
        /// <returns><c>true</c> if this instance is [is update available for device] the specified deviceSeries rs ts; otherwise, <c>false</c>.</returns>
        bool IsUpdateAvailableForDevice(WeltaviaDeviceSeries deviceSeries, uint deviceRS, uint deviceTS);

        /// <summary>
        /// Gets the latest firmware file for device.
        /// </summary>
        /// <returns>The latest firmware file.</returns>
        FirmwareFile GetLatestFWFile(WeltaviaDeviceSeries deviceSeries);

        /// <summary>
        /// Initializes and starts the update procedure for a connected ble device.
        /// </summary>
        /// <returns>The device.</returns>
        /// <param name="product">Ble product.</param>
        /// <param name="firmwareFile">Firmware file.</param>
        /// <param name="OtaProgress">The progress eventhandler.</param>
        /// <param name="OtaCompleted">The completed eventhandler.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task UpdateDevice(IBleProduct product, FirmwareFile firmwareFile, EventHandler<OtaProgressEventArgs> OtaProgress, EventHandler<OtaCompletedEventArgs> OtaCompleted, CancellationToken cancellationToken);

        /// <summary>
        /// Gets a value indicating whether a firmware update is running.
        /// </summary>
        /// <value><c>true</c> if this instance is update running; otherwise, <c>false</c>.</value>
        bool IsUpdateRunning { get; }
    }
}
