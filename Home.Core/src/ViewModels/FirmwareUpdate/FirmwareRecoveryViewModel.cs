/*
 * Runs a firmware recovery pass over the BLE products handed in through Prepare. RecoverDevices
 * connects to each product in turn, looks up the newest firmware file for its device series
 * (syncing app data first when none is found), and flashes it through the firmware update service.
 * Sync progress, reported through IProgress<float>, and OTA transfer progress both feed the one
 * Progress property, which is reset between phases. OTA completion callbacks count successes and,
 * at the last device, start the success or partial-failure dialog, while the loop itself reports
 * failure when the last device was never flashed and nothing was cancelled. Cancel and the app
 * resigning active stop work through two token sources, which are disposed when the view finishes.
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
using Home.Core.Models.Messages;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.ViewModels.FirmwareUpdate
{
    public class FirmwareRecoveryViewModel : BaseConnectedViewModel<List<IBleProduct>>, IProgress<float>
    {
        /// <summary>
        /// Length in milliseconds of the BLE scan that refreshAvailableDevices runs before each
        /// closing dialog.
        /// </summary>
        private const int SCAN_MILLIS = 1000;
        /// <summary>
        /// Pause in milliseconds after each upload returns, and again at the start of
        /// updateSuccess.
        /// </summary>
        private const int FLASH_DELAY_MILLIS = 7000;

        private IBleProductManager _bleProductManager;
        private IFirmwareUpdateService _firmwareUpdateService;
        private IAppDataSyncCoreService _appDataSyncService;
        /// <summary>
        /// Both sources are created once in the constructor and never replaced, so a cancellation
        /// stays in force for the rest of this view model's life. The update source goes to
        /// UpdateDevice and is checked after every device; the sync source goes to
        /// SyncAppDataWithServer.
        /// </summary>
        private CancellationTokenSource _updateCancellationSource;
        private CancellationTokenSource _syncCancellationSource;
        private MvxSubscriptionToken _appStateObserverToken;
        /// <summary>
        /// Set only by Prepare. It must be set before RecoverDevices or
        /// setInitialTitleAndDescription run, because both read its Count.
        /// </summary>
        private List<ComLib.IBleProduct> _devicesNeedingRecovery;

        #region Commands

        public IMvxAsyncCommand RecoverDevicesCommand { get; private set; }

        #endregion

        #region Fields

        private float _progress;
        /// <summary>
        /// Incremented only by BleProductOnOtaCompleted on a successful OTA, and compared with the
        /// list size to choose the closing dialog.
        /// </summary>
        private int _deviceUpdateSuccessCount;
        private bool _isRecoveryRunning;
        /// <summary>
        /// One-based index of the device the loop is currently on, counted whether or not that
        /// device is flashed. With three devices it reads 1, 2, 3.
        /// </summary>
        private int _devicesRecovered;
        private string _description;
        private string _title;

        #endregion

        /// <summary>
        /// Resolves the three services from the Mvx container.
        /// </summary>
        public static FirmwareRecoveryViewModel Create()
        {
            return new FirmwareRecoveryViewModel(
                Mvx.Resolve<IBleProductManager>(),
                Mvx.Resolve<IFirmwareUpdateService>(),
                Mvx.Resolve<IAppDataSyncCoreService>());
        }

        #region Constructor / Dispose

        public FirmwareRecoveryViewModel(IBleProductManager bleProductManager,
            IFirmwareUpdateService firmwareUpdateService,
            IAppDataSyncCoreService appDataSyncService)
        {
            _bleProductManager = bleProductManager;
            _firmwareUpdateService = firmwareUpdateService;
            _appDataSyncService = appDataSyncService;

            _updateCancellationSource = new CancellationTokenSource();
            _syncCancellationSource = new CancellationTokenSource();
            RecoverDevicesCommand = new MvxAsyncCommand(RecoverDevices);

            // Subscribing here means a move to the background is caught during any phase. The
            // subscription is removed again in Cancel and closePopover.
            SubscribeAppStateChanges();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Cancel the current operation and close the view
        /// </summary>
        public override void Cancel()
        {
            // Unsubscribing first means a later WillResignActive cannot start the canceled dialog
            // on a view that is already closing.
            UnsubscribeAppStateChanges();
            _updateCancellationSource.Cancel();
            _syncCancellationSource.Cancel();
            base.Cancel();
        }

        public override void Prepare(List<ComLib.IBleProduct> parameter)
        {
            _devicesNeedingRecovery = parameter;

            setInitialTitleAndDescription();
        }

        public float Progress
        {
            get { return _progress; }
            private set
            {
                // Every value is logged, so OTA callbacks can write one log line per reported
                // chunk.
                this.Log($"Progress: {value}");
                SetProperty(ref _progress, value);
            }
        }

        public string Description
        {
            get { return _description; }
            private set { SetProperty(ref _description, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool IsRecoveryRunning
        {
            get { return _isRecoveryRunning; }
            private set { SetProperty(ref _isRecoveryRunning, value); }
        }

        #endregion

        #region BaseConnectedViewModel 

        protected override bool ManagesDisconnects => true;

        #endregion

        #region Private helpers

        private async Task RecoverDevices()
        {
            // Guard against re-entry: the flag goes back to false only in closePopover, so a
            // second command execution during a run does nothing.
            if (IsRecoveryRunning == false)
            {
                IsRecoveryRunning = true;
                _devicesRecovered = 0;
                Progress = 0;
                _deviceUpdateSuccessCount = 0;
                IEnumerator<IBleProduct> devicesNeedingRecovery = _devicesNeedingRecovery.GetEnumerator();
                // Reset for each device and set only when an upload starts. After the loop it
                // shows whether the final device reached UpdateDevice; if it did, the OTA
                // completion callback owns the closing dialog.
                bool lastDeviceFlashed = false;

                while (devicesNeedingRecovery.MoveNext())
                {
                    IBleProduct bleProduct = devicesNeedingRecovery.Current;
                    lastDeviceFlashed = false;
                    _devicesRecovered++;
                    if (_devicesNeedingRecovery.Count > 1)
                    {
                        Title = String.Format(Loca["_key_updating_device_x_out_of_y"].Value, _devicesRecovered, _devicesNeedingRecovery.Count);
                    }
                    else
                    {
                        Title = Loca["_key_flashing_firmware"].Value;
                    }

                    // Whether the connect worked is read from the service state below, so a
                    // product that fails to connect is simply skipped.
                    await WeltaviaDeviceCoreService.Connect(bleProduct, 5000);
                    // A device is also skipped while another update is already running.
                    if (WeltaviaDeviceCoreService.IsConnected &&
                        CurrentConnectedDevice.BleProduct != null &&
                        CurrentConnectedDevice.DeviceInfo != null &&
                        _firmwareUpdateService.IsUpdateRunning == false)
                    {
                        FirmwareFile fileToBeFlashed = _firmwareUpdateService.GetLatestFWFile(CurrentConnectedDevice.DeviceInfo.DeviceSeries);

                        // No local file: unzip the bundled fallback data and sync with the server,
                        // and look the file up again if either succeeded.
                        if (fileToBeFlashed == null)
                        {
                            Description = Loca["_key_sync_firmware_files"].Value;
                            var fallbackUnzipped = await _appDataSyncService.UnzipFallbackData(CurrentConnectedDevice.DeviceInfo.DeviceSeries);
                            var syncSuccess = await _appDataSyncService.SyncAppDataWithServer(CurrentConnectedDevice.DeviceInfo.DeviceSeries, _syncCancellationSource.Token, this);
                            // Progress is set to 1 to mark the end of the sync, then reset to 0
                            // before the upload starts.
                            Progress = 1;
                            if (_syncCancellationSource.IsCancellationRequested == false &&
                                (fallbackUnzipped || syncSuccess))
                            {
                                fileToBeFlashed = _firmwareUpdateService.GetLatestFWFile(CurrentConnectedDevice.DeviceInfo.DeviceSeries);
                                Progress = 0;
                            }
                            else
                            {
                                // Leaves the whole loop, so the remaining devices are not tried.
                                // The failure dialog then follows unless the sync was cancelled.
                                break;
                            }
                        }

                        // The second lookup can still return null. In that case the device is
                        // passed over without flashing, and lastDeviceFlashed stays false.
                        if (fileToBeFlashed != null)
                        {
                            Description = Loca["_key_uploading_firmware"].Value;
                            lastDeviceFlashed = true;
                            // Progress and completion come back through the two callbacks, which
                            // update Progress and the success count while this call is awaited.
                            await _firmwareUpdateService.UpdateDevice(
                                CurrentConnectedDevice.BleProduct,
                                fileToBeFlashed,
                                BleProductOnOtaProgress,
                                BleProductOnOtaCompleted,
                                _updateCancellationSource.Token);
                            Description = Loca["_key_flashing_firmware"].Value;
                            await Task.Delay(FLASH_DELAY_MILLIS);
                        }
                    }

                    // Cancellation is checked only between devices. A cancel during a connect or
                    // delay takes effect after the current device finishes.
                    if (_updateCancellationSource.IsCancellationRequested)
                    {
                        break;
                    }
                }

                // Example with two devices: the first flashes (success count 1) and the second
                // fails to connect. lastDeviceFlashed is false, so updateFailedForAtLeastOneDevice
                // runs. With no success at all, updateFailed runs instead.
                if (lastDeviceFlashed == false &&
                    _updateCancellationSource.IsCancellationRequested == false &&
                    _syncCancellationSource.IsCancellationRequested == false)
                {
                    if (_deviceUpdateSuccessCount == 0)
                    {
                        await updateFailed();
                    }
                    else
                    {
                        await updateFailedForAtLeastOneDevice();
                    }
                }
            }
        }

        private void BleProductOnOtaProgress(object sender, OtaProgressEventArgs args)
        {
            // Skipping a zero Total avoids a NaN or infinite float. Index 50 of Total 200 gives
            // 0.25.
            if (args.Total != 0)
            {
                Progress = (float)args.Index / (float)args.Total;
            }
        }

        private void BleProductOnOtaCompleted(object sender, OtaCompletedEventArgs args)
        {
            if (args.Success)
            {
                _deviceUpdateSuccessCount++;
                Progress = 1;

                // Example with three devices where the first failed: at the third completion the
                // success count is 2, not 3, but _devicesRecovered is 3, so the partial-failure
                // dialog starts. Task.Run lets the callback return without waiting on the delay,
                // scan and dialog.
                if (_deviceUpdateSuccessCount == _devicesNeedingRecovery.Count)
                {
                    Task.Run(() => updateSuccess());
                }
                else if (_devicesRecovered == _devicesNeedingRecovery.Count)
                {
                    Task.Run(() => updateFailedForAtLeastOneDevice());
                }
            }
            else if (args.Failure != OtaFailure.Cancelled && _devicesRecovered == _devicesNeedingRecovery.Count)
            {
                Task.Run(() => updateFailed());
            }
        }

        private void setInitialTitleAndDescription()
        {
            Title = Loca["_key_update_necessary_title"].Value;
            if (_devicesNeedingRecovery.Count == 1)
            {
                Description = Loca["_key_update_necessary_text"].Value;
            }
            else
            {
                Description = Loca["_key_update_necessary_multi_product_text"].Value;
            }
        }

        private async Task updateFailed()
        {
            //try to find and connect all the remaining device
            await refreshAvailableDevices(SCAN_MILLIS);

            Description = Loca["_key_fw_update_failed_text"].Value;
            await DialogService.ShowMessage(Loca["_key_fw_udate_failed_title"].Value,
                Loca["_key_fw_update_failed_text"].Value,
                Loca["_key_button_ok"].Value);
            closePopover();
        }

        private async Task updateFailedForAtLeastOneDevice()
        {
            //try to find and connect all the remaining device
            await refreshAvailableDevices(SCAN_MILLIS);

            // Number of devices not updated. Three devices with two successes leaves 1 and picks
            // the singular text.
            if ((_devicesNeedingRecovery.Count - _deviceUpdateSuccessCount) == 1)
            {
                Description = Loca["_key_fw_update_failed_for_one_device_text"].Value;
            }
            else
            {
                Description = Loca["_key_fw_update_failed_for_multi_device_text"].Value;
            }

            // Description is passed so the dialog shows the text just chosen.
            await DialogService.ShowMessage(Loca["_key_fw_udate_failed_title"].Value,
                Description,
                Loca["_key_button_ok"].Value);
            closePopover();
        }

        /// <summary>
        /// Unlike the other outcomes, no device scan runs before this dialog.
        /// </summary>
        private async Task updateCanceled()
        {
            Description = Loca["_key_fw_update_canceled_text"].Value;
            await DialogService.ShowMessage(Loca["_key_fw_udate_canceled_title"].Value,
                Loca["_key_fw_update_canceled_text"].Value,
                Loca["_key_button_ok"].Value);
            closePopover();
        }
        
        async Task updateSuccess()
        {
            await Task.Delay(FLASH_DELAY_MILLIS);
            //try to find and connect all the remaining devices
            await refreshAvailableDevices(SCAN_MILLIS);

            if (_devicesNeedingRecovery.Count == 1)
            {
                Description = Loca["_key_fw_update_success_text"].Value;
            }
            else
            {
                Description = Loca["_key_fw_update_multi_success_text"].Value;
            }

            await DialogService.ShowMessage(Loca["_key_fw_udate_success_title"].Value,
                Description,
                Loca["_key_button_ok"].Value);
            closePopover();
        }

        /// <summary>
        /// Ends a run: after this the observer is gone, RecoverDevices can start again, and the
        /// overlay is asked to close.
        /// </summary>
        private void closePopover()
        {
            UnsubscribeAppStateChanges();
            IsRecoveryRunning = false;
            Messenger.Publish(new DismissOverlayMessage(this));
        }

        /// <summary>
        /// Clears the known products, scans for scanPeriod milliseconds, stops, then tells
        /// subscribers that the device list changed.
        /// </summary>
        private async Task refreshAvailableDevices(int scanPeriod)
        {
            _bleProductManager.Clear();
            _bleProductManager.StartScan();
            await Task.Delay(scanPeriod);
            _bleProductManager.StopScan();
            Messenger.Publish(new RefreshDeviceListMessage(this));
        }

        private void SubscribeAppStateChanges()
        {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _appStateObserverToken = messenger.Subscribe<AppRunStateChangedMessage>(appStateChanged);
        }

        private void UnsubscribeAppStateChanges()
        {
            // The null check lets Cancel and closePopover both call this without unsubscribing
            // twice.
            if (_appStateObserverToken != null)
            {
                var messenger = Mvx.Resolve<IMvxMessenger>();
                messenger.Unsubscribe<AppRunStateChangedMessage>(_appStateObserverToken);
                _appStateObserverToken = null;
            }
        }

        private void appStateChanged(AppRunStateChangedMessage message)
        {
            // Only WillResignActive reacts. Both sources are cancelled before the dialog so the
            // running loop and the sync stop at their next check.
            if (message.RunState == AppRunState.WillResignActive)
            {
                _updateCancellationSource.Cancel();
                _syncCancellationSource.Cancel();
                Task.Run(() => updateCanceled());
            }
        }

        #endregion

        #region IProgress

        /// <summary>
        /// Called by SyncAppDataWithServer, which receives this instance as its progress sink.
        /// </summary>
        public void Report(float value)
        {
            Progress = value;
        }

        #endregion

        #region IMessageSender

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The token sources are disposed only when the view is finishing, so a view destroyed
            // without finishing keeps usable sources.
            if (viewFinishing)
            {
                _updateCancellationSource.Dispose();
                _syncCancellationSource.Dispose();
            }
            base.ViewDestroy(viewFinishing);
        }

        #endregion
    }
}
