/*
 * Finds the newest firmware file stored for a device series and installs it over BLE. Files are
 * listed from a series-specific folder and ordered by numeric RS then TS version, and the last one
 * is compared with the device's versions. UpdateDevice reads the chosen file, attaches the
 * caller's progress and completion handlers to the product, runs its OTA update and detaches the
 * handlers afterwards. IsUpdateRunning blocks a second update while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ComLib;

using Weltavia.OTA.Library;

using Helper.Extensions;

using Home.Core.Models;
using Home.Core.Models.FirmwareUpdate;
using Home.Core.Services.Interfaces;

using MvvmCross.Plugins.File;

namespace Home.Core.Services
{
    public class FirmwareUpdateService : IFirmwareUpdateService
    {
        public bool IsUpdateRunning { get; private set; }

        private IMvxFileStore _fileStore;

        public FirmwareUpdateService(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
            IsUpdateRunning = false;
        }

        public bool IsUpdateAvailableForDevice(WeltaviaDeviceSeries deviceSeries, uint deviceRS, uint deviceTS)
        {
            // GAM devices with a TS below 72 never report an update, whatever files exist.
            if (deviceSeries == WeltaviaDeviceSeries.GAM && deviceTS < 72)
            {
                return false;
            }

            var latestFirmwareFile = GetLatestFWFile(deviceSeries);

            if(latestFirmwareFile == null)
            {
                return false;
            }

            uint latestRSVersion = 0;
            uint latestTSVersion = 0;

            // If a version fails to parse, the values not yet set stay 0; with RS at 0 the
            // comparison below can never be true, so a bad file name yields no update.
            try
            {
                latestRSVersion = Convert.ToUInt32(latestFirmwareFile.RsVersion.Trim());
                latestTSVersion = Convert.ToUInt32(latestFirmwareFile.TsVersion.Trim());
            }
            catch (Exception)
            {

            }

            // RS dominates and TS breaks ties: a latest file of 5/3 beats a device at 4/9 and one
            // at 5/2, but not one at 5/3.
            return (latestRSVersion > deviceRS) || (latestRSVersion == deviceRS && latestTSVersion > deviceTS);
        }

        public FirmwareFile GetLatestFWFile(WeltaviaDeviceSeries deviceSeries)
        {
            var availableFWs = GetAvailableFirmwareFilesForDeviceSeries(deviceSeries);
            FirmwareFile latestFirmwareFile = null;

            // A single file is returned directly by the fallback below, and an empty list gives
            // null.
            if (availableFWs.Count > 1)
            {
                // Ordering is by number, RS first and then TS, so "10_1" sorts after "9_1".
                latestFirmwareFile = availableFWs.OrderBy(x => ParseVersion(x.RsVersion)).ThenBy(x => ParseVersion(x.TsVersion)).LastOrDefault();
            }

            latestFirmwareFile = latestFirmwareFile ?? availableFWs?.FirstOrDefault();

            return latestFirmwareFile;
        }

        public async Task UpdateDevice(IBleProduct product, FirmwareFile firmwareFile, EventHandler<OtaProgressEventArgs> OtaProgress, EventHandler<OtaCompletedEventArgs> OtaCompleted, CancellationToken cancellationToken)
        {
            if (!IsUpdateRunning)
            {
                // If an update is already running, the product is not Ready, the series differs or
                // the file is missing, the method returns without raising any event.
                if (product.ConnectionState == ConnectionState.Ready && (int)firmwareFile.DeviceSeries == product.DeviceSeries)
                {
                    var path = firmwareFile.FilePath;

                    if (_fileStore.Exists(path))
                    {
                        var completionReported = false;
                        // Records whether the product itself raised OtaCompleted, so the catch
                        // block does not send the caller a second completion.
                        EventHandler<OtaCompletedEventArgs> onCompleted = (s, e) => completionReported = true;

                        try
                        {
                            IsUpdateRunning = true;

                            var otaFile = new OtaFile(OtaFirmwareImageType.DfuImage, System.IO.File.ReadAllBytes(path));
                            var otaOptions = new OtaOptions();

                            // Handlers are attached just before the update and removed in finally,
                            // so repeated calls do not leave duplicate subscriptions on the
                            // product.
                            product.OtaProgress += OtaProgress;
                            product.OtaCompleted += OtaCompleted;
                            product.OtaCompleted += onCompleted;

                            await product.UpdateAsync(otaFile, otaOptions, cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged and swallowed; callers learn the result only
                            // through the OtaCompleted handler, which is raised here when the
                            // update failed before the product reported its completion.
                            this.Log($"Exception occured: \n{ex.Message}");
                            if (!completionReported)
                            {
                                OtaCompleted?.Invoke(product, new OtaCompletedEventArgs(OtaFailure.FileTransfer));
                            }
                        }
                        finally
                        {
                            IsUpdateRunning = false;

                            if (product != null)
                            {
                                product.OtaProgress -= OtaProgress;
                                product.OtaCompleted -= OtaCompleted;
                                product.OtaCompleted -= onCompleted;
                            }
                        }
                    }
                }
            }
        }

        private static uint ParseVersion(string version)
        {
            uint number;
            // TryParse sets the result to 0 on null or bad text, so such versions sort before
            // every real version.
            uint.TryParse(version?.Trim(), out number);
            return number;
        }

        private List<FirmwareFile> GetAvailableFirmwareFilesForDeviceSeries(WeltaviaDeviceSeries deviceSeries)
        {
            var availableFirmwareFiles = new List<FirmwareFile>();

            // The path is the series folder, then the lowercased series string, then
            // DeviceData/firmware. Every file found there becomes a FirmwareFile, and a missing
            // folder gives an empty list after logging.
            var folderNameToSearch = System.IO.Path.Combine(deviceSeries.GetFolderName(), deviceSeries.ToDeviceSeriesString(true).ToLower(), "DeviceData/firmware");

            if (_fileStore.FolderExists(folderNameToSearch))
            {
                var files = _fileStore.GetFilesIn(folderNameToSearch);

                foreach (var fileName in files)
                {
                    var fwFile = new FirmwareFile(deviceSeries, fileName);
                    availableFirmwareFiles.Add(fwFile);
                }
            }
            else
            {
                this.Log($"Folder {folderNameToSearch} does not exist.");  
            }

            return availableFirmwareFiles;
        }
    }
}
