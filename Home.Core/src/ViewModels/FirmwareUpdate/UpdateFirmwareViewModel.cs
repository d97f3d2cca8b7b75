/*
 * Drives a firmware-update screen for a connected Bluetooth device. checkUpdateAvailable parses
 * the device's "RS.TS" version string, asks the update service whether a newer file exists, and
 * sets the bound IsUpdateAvailable, FirmwareVersion and ProgressText. StartUpdate asks the user to
 * confirm, records the product's Uuid and unique id, enters full screen, and hands the latest file
 * to the service along with progress and completion callbacks and a cancellation token. On success
 * the view model waits, rescans, reconnects to the same product and compares its reported version
 * with the file's; other outcomes show their own dialogs. An app-state subscription made in the
 * constructor can cancel a started upload, and close removes that subscription.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ComLib;
using Geberit.OTA.Library;
using Helper.Extensions;
using Helper.Models.Localisation;
using Home.Core.Models;
using Home.Core.Models.FirmwareUpdate;
using Home.Core.Models.Messages;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.ViewModels.FirmwareUpdate {
    public class UpdateFirmwareViewModel : BaseConnectedViewModel {
        /// <summary>
        /// Zero is passed as the TS value when no version could be read, so deviceIsUpToDate can
        /// tell "unknown" apart from a real version.
        /// </summary>
        const uint INVALID_TS = 0;
        const bool FORCE_UPDATE = false;
        const int SCAN_TIME_MILLIS = 2000;
        const int MAX_RETRY_COUNT = 2;
        /// <summary>
        /// With two attempts of a 10 s wait plus a 2 s scan each, the reconnect-failed dialog
        /// appears after roughly 24 s, plus any time spent in Connect.
        /// </summary>
        const int RECONNECT_DELAY_MILLIS = 10000;

        readonly IFirmwareUpdateService _firmwareUpdateService;
        readonly IBleProductManager _bleProductManager;
        /// <summary>
        /// One source serves every upload on this screen. It is replaced in StartUpdate only after
        /// it has been cancelled.
        /// </summary>
        CancellationTokenSource _cancellationSource;
        /// <summary>
        /// Stays null until the first upload starts and is never cleared afterwards;
        /// appStateChanged cancels only when this has a value.
        /// </summary>
        CancellationToken? _updateCancellationToken;
    
        LocalizableString _progressText;
        int _progress;
        bool _isUpdateAvailable;
        string _firmwareVersion;
        /// <summary>
        /// These are saved when the upload starts, because reconnectWithDelay needs them to find
        /// the same product again after a fresh scan.
        /// </summary>
        string _productUuid;
        uint? _deviceUniqueId;

        public bool IsUpdateAvailable {
            get => _isUpdateAvailable;
            set => SetProperty(ref _isUpdateAvailable, value);
        }

        public string FirmwareVersion {
            get => _firmwareVersion;
            set => SetProperty(ref _firmwareVersion, value);
        }

        public LocalizableString ProgressText {
            get => _progressText;
            set => SetProperty(ref _progressText, value);
        }

        public int Progress {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        protected override bool ManagesDisconnects => true;
        MvxSubscriptionToken appStateObserverToken;

        public IMvxCommand CheckUpdateAvailableCommand { get; private set; }
        public IMvxAsyncCommand StartUpdateCommand { get; private set; }
        public IMvxAsyncCommand CloseCommand { get; private set; }
        public MvxInteraction<object> EnterFullScreenModeInteraction { get; private set; }
        public MvxInteraction<object> LeaveFullScreenModeInteraction { get; private set; }
        
        /// <summary>
        /// The subscription made here stays active until close runs.
        /// </summary>
        public UpdateFirmwareViewModel(IFirmwareUpdateService firmwareUpdateService, IBleProductManager productManager) {
            CheckUpdateAvailableCommand = new MvxCommand(checkUpdateAvailable);
            StartUpdateCommand = new MvxAsyncCommand(StartUpdate);
            CloseCommand = new MvxAsyncCommand(close);
            EnterFullScreenModeInteraction = new MvxInteraction<object>();
            LeaveFullScreenModeInteraction = new MvxInteraction<object>();

            _firmwareUpdateService = firmwareUpdateService;
            _bleProductManager = productManager;
            _cancellationSource = new CancellationTokenSource();
            
            SubscribeAppStateChanges();
        }

        /// <summary>
        /// If there is no device, or parsing throws (no '.', or a non-numeric part), control falls
        /// through to the Unknown/INVALID_TS case, which shows the generic up-to-date text.
        /// GetLatestFWFile is called outside the try, so an exception it throws is not caught here.
        /// </summary>
        void checkUpdateAvailable() {
            if (CurrentConnectedDevice != null) {
                var newestFirmware = _firmwareUpdateService.GetLatestFWFile(CurrentConnectedDevice.DeviceInfo.DeviceSeries);
                Progress = 0;

                try {
                    // Example: "1.72" splits into "1" and "72", giving deviceRs 1 and deviceTs 72.
                    var nums = CurrentConnectedDevice.DataPoints.FirmwareVersionShortString.Split('.');
                    var deviceRs = Convert.ToUInt32(nums[0].Trim());
                    var deviceTs = Convert.ToUInt32(nums[1].Trim());

                    if (_firmwareUpdateService.IsUpdateAvailableForDevice(CurrentConnectedDevice.DeviceInfo.DeviceSeries, deviceRs, deviceTs)) {
                        deviceNeedsUpdate(newestFirmware);
                    }
                    else {
                        deviceIsUpToDate(CurrentConnectedDevice.DeviceInfo.DeviceSeries, deviceTs);
                    }
                    // Returning here skips the fallback call below, which runs only when there is
                    // no device or parsing has failed.
                    return;
                }
                catch {
                    Log.Debug("Failed to read and parse versions from device");
                }
            }
            deviceIsUpToDate(WeltaviaDeviceSeries.Unknown, INVALID_TS);
        }

        void deviceIsUpToDate(WeltaviaDeviceSeries deviceSeries, uint deviceTs) {
            IsUpdateAvailable = false;
            FirmwareVersion = FirmwareVersionString;

            // Example: a GAM device reporting "1.70" has TS 70, which is below 72, so it gets the
            // no-update text. "1.72", or a failed parse (TS 0), gets the up-to-date text.
            if (deviceSeries == WeltaviaDeviceSeries.GAM && deviceTs != INVALID_TS && deviceTs < 72) {
                ProgressText = Loca[LocaKeys._key_fw_update_noupdate];
            }
            else {
                ProgressText = Loca[LocaKeys._key_device_up_to_date];
            }
        }

        string FirmwareVersionString {
            get {
                // When the version string is null, the "v--.--" placeholder is appended to the
                // localized label instead.
                if (CurrentConnectedDevice?.DataPoints.FirmwareVersionShortString == null) {
                    return Loca[LocaKeys._key_firmware].Value + " v--.--";
                }
                return Loca[LocaKeys._key_firmware].Value + " v" + CurrentConnectedDevice?.DataPoints.FirmwareVersionShortString;
            }
        }

        void deviceNeedsUpdate(FirmwareFile newestFirmware) {
            IsUpdateAvailable = true;
            // Shows the file's version, not the device's. For example, RsVersion 1 and TsVersion
            // 75 give "v1.75" after the label.
            FirmwareVersion = Loca[LocaKeys._key_firmware].Value + " v" + newestFirmware.RsVersion + "." + newestFirmware.TsVersion;
            ProgressText = Loca[LocaKeys._key_update_description];
        }

        async Task close() {
            UnsubscribeAppStateChanges();
            await NavigationService.Close(this);
        }

        /// <summary>
        /// Proceeds only if the user pressed OK, the device is connected with product and info
        /// present, and no update is already running. UpdateDevice is awaited, but the outcome is
        /// reported through the two callbacks.
        /// </summary>
        async Task StartUpdate() {
            var result = await DialogService.ShowMessage(Loca[LocaKeys._key_fw_start_update_title].Value, 
                				Loca[LocaKeys._key_fw_start_update_text].Value,
                				Loca[LocaKeys._key_button_ok].Value,
                				Loca[LocaKeys._key_button_cancel].Value);

            if (result && WeltaviaDeviceCoreService.IsConnected && CurrentConnectedDevice.BleProduct != null && CurrentConnectedDevice.DeviceInfo != null  &&
                _firmwareUpdateService.IsUpdateRunning == false) {
                _productUuid = CurrentConnectedDevice.BleProduct.Uuid;
                _deviceUniqueId = CurrentConnectedDevice.BleProduct.DeviceUniqueId;
                EnterFullScreenModeInteraction.Raise(null);
                // The file is looked up again here rather than taken from checkUpdateAvailable.
                var updateFile = _firmwareUpdateService.GetLatestFWFile(CurrentConnectedDevice.DeviceInfo.DeviceSeries);

                ProgressText = Loca[LocaKeys._key_uploading_firmware];
                // The token is set only once an upload starts, so going inactive before that
                // cancels nothing. A cancelled source is replaced here, so a later upload on this
                // screen starts with a fresh token.
                if (_cancellationSource.IsCancellationRequested) {
                    _cancellationSource = new CancellationTokenSource();
                }
                _updateCancellationToken = _cancellationSource.Token;
                await _firmwareUpdateService.UpdateDevice(CurrentConnectedDevice.BleProduct, updateFile, BleProductOnOtaProgress, 
                    BleProductOnOtaCompleted, _updateCancellationToken.Value);
                return;
            }

            // When the user cancels on a connected device, or an update is already running,
            // nothing further happens. Only a missing connection, product or info shows the
            // start-failed dialog and closes the screen.
            if (WeltaviaDeviceCoreService.IsConnected == false || CurrentConnectedDevice.BleProduct == null || CurrentConnectedDevice.DeviceInfo == null) {
                await DialogService.ShowMessage(Loca[LocaKeys._key_fw_update_start_failed_title].Value,
                    Loca[LocaKeys._key_fw_update_start_failed_text].Value,
                    Loca[LocaKeys._key_button_ok].Value);
                await NavigationService.Close(this);
            }
        }

        void BleProductOnOtaProgress(object sender, OtaProgressEventArgs args) {
            // A zero Total is skipped, because the double division would otherwise produce NaN or
            // infinity. Example: Index 250 of Total 1000 gives 25.
            if (args.Total != 0) {
                var progress = ((double) args.Index / args.Total) * 100;
                Progress = (int) progress;
                this.Log($"Progress: {Progress}");
            }
        }

        /// <summary>
        /// The follow-up work is started with Task.Run and not awaited, so the callback returns at
        /// once and exceptions from those tasks are not observed here. Interrupted leads to the
        /// canceled dialog; any other failure leads to the failed dialog.
        /// </summary>
        void BleProductOnOtaCompleted(object sender, OtaCompletedEventArgs args) {
            if (args.Success) {
                Progress = 100;
                Task.Run(() => reconnectWithDelay(RECONNECT_DELAY_MILLIS));
            } else {
                if (args.Failure == OtaFailure.Interrupted) {
                    Task.Run(() => updateCanceled());
                }
                else {
                    Task.Run(() => updateFailed());
                }
            }
        }
        
        /// <summary>
        /// Each attempt waits, scans, and then looks for the saved product. If no product is found,
        /// the loop moves on to the next attempt. If a product is found but Connect does not
        /// connect, the attempt ends at once with the reconnect-failed dialog instead of retrying.
        /// </summary>
        async Task reconnectWithDelay(int delayMillis, int maxRetryCount = MAX_RETRY_COUNT) {
            int retryCount = 0;
            ProgressText = Loca[LocaKeys._key_flashing_firmware];
            for (; retryCount < maxRetryCount; retryCount++) {
                await Task.Delay(delayMillis);
                
                ProgressText = Loca[LocaKeys._key_restart_and_reconnect];
                await scanForDevices(SCAN_TIME_MILLIS);
                var productToConnect = productForOneOfTheIDs(_productUuid, _deviceUniqueId);

                if (productToConnect != null) {
                    this.Log($"Found product with id {productToConnect.Uuid}. Connecting...");
                    await WeltaviaDeviceCoreService.Connect(productToConnect);
                    
                    if (WeltaviaDeviceCoreService.IsConnected) {
                        this.Log($"Connected with product with id {productToConnect.Uuid}.");
                        var deviceSeries = CurrentConnectedDevice.DeviceInfo.DeviceSeries;
                        // This is refreshed before FirmwareVersionShortString is read, so the
                        // comparison below reads the versions again after the reconnect.
                        CurrentConnectedDevice.DataPoints.RefreshDeviceFirmwareRsTs();
                        var deviceFirmwareVersion = CurrentConnectedDevice.DataPoints.FirmwareVersionShortString;
                        var latestFirmware = _firmwareUpdateService.GetLatestFWFile(deviceSeries);
                        var updateFirmwareVersion =
                            $"{latestFirmware.RsVersion}.{latestFirmware.TsVersion}";
                        
                        this.Log($"Device FirmareVersion: {deviceFirmwareVersion}\nFirmware file version: {updateFirmwareVersion}");
                        
                        // This is an exact string comparison of "RS.TS". Example: file 1.75
                        // against a device reporting "1.75" succeeds, while "1.74" goes to
                        // updateFailed. Demo mode always counts as success.
                        if (AppState.IsDemoModeActive || updateFirmwareVersion.Equals(deviceFirmwareVersion)) {
                            ProgressText = Loca[LocaKeys._key_fw_update_success_text];
                            await DialogService.ShowMessage(Loca[LocaKeys._key_fw_udate_success_title].Value, Loca[LocaKeys._key_fw_update_success_text].Value,
                                Loca[LocaKeys._key_button_ok].Value);
                            LeaveFullScreenModeInteraction.Raise(null);
                        }
                        else {
                            await updateFailed();
                        }
                        return;
                    }
                    else {
                        this.Log($"Reconnecting to device with id {productToConnect?.Uuid} failed.");
                        await showReconnectFailed();
                        return;
                    }
                }
            }

            // The loop leaves early only through a return, so reaching here always
            // means every attempt failed; a failed Connect inside the loop shows the dialog too,
            // which closes the screen.
            if (retryCount == maxRetryCount) {
                this.Log($"Failed to reconnect after {retryCount} times.");
                await showReconnectFailed();
            }
        }


        /// <summary>
        /// Leaves full screen but keeps this screen open, unlike showReconnectFailed, which also
        /// closes it.
        /// </summary>
        async Task updateFailed() {
            ProgressText = Loca[LocaKeys._key_fw_update_failed_text];
            await DialogService.ShowMessage(Loca[LocaKeys._key_fw_udate_failed_title].Value, Loca[LocaKeys._key_fw_update_failed_text].Value, Loca[LocaKeys._key_button_ok].Value);
            LeaveFullScreenModeInteraction.Raise(null);
        }
        /// <summary>
        /// Same flow as updateFailed, with the canceled texts; it is reached when the upload
        /// reports Interrupted.
        /// </summary>
        async Task updateCanceled() {
            ProgressText = Loca[LocaKeys._key_fw_update_canceled_text];
            await DialogService.ShowMessage(Loca[LocaKeys._key_fw_udate_canceled_title].Value, Loca[LocaKeys._key_fw_update_canceled_text].Value, Loca[LocaKeys._key_button_ok].Value);
            LeaveFullScreenModeInteraction.Raise(null);
        }

        /// <summary>
        /// Used both when Connect fails and when every scan attempt misses the product; in either
        /// case the screen is closed after the dialog.
        /// </summary>
        async Task showReconnectFailed() {
            ProgressText = Loca[LocaKeys._key_reconnect_failed_text];
            await DialogService.ShowMessage(Loca[LocaKeys._key_reconnect_failed_title].Value, Loca[LocaKeys._key_reconnect_failed_text].Value, Loca[LocaKeys._key_button_ok].Value);
            await NavigationService.Close(this);
        }

        async Task scanForDevices(int scanPeriodMillis) {
            // Clearing first means BleProductList holds only products seen during this fixed scan
            // window.
            _bleProductManager.Clear();
            _bleProductManager.StartScan();
            await Task.Delay(scanPeriodMillis);
            _bleProductManager.StopScan();
        }

        IBleProduct productForOneOfTheIDs(string uuid, uint? deviceUniqueId) {
            if (deviceUniqueId != null) {
                // Matches on Uuid or on the saved unique id. SingleOrDefault returns null when
                // there is no match and throws InvalidOperationException if two products match,
                // for example one with the old Uuid and another with the same unique id.
                return _bleProductManager.BleProductList.Cast<IBleProduct>().SingleOrDefault(i => i.Uuid.Equals(uuid) || i.DeviceUniqueId == deviceUniqueId);
            }

            return _bleProductManager.BleProductList.Cast<IBleProduct>().SingleOrDefault(i => i.Uuid.Equals(uuid));
        }
        void SubscribeAppStateChanges() {
            var messenger = Mvx.Resolve<IMvxMessenger>();
            appStateObserverToken = messenger.Subscribe<AppRunStateChangedMessage>(appStateChanged);
        }
        /// <summary>
        /// Nulling the token makes a second call harmless.
        /// </summary>
        void UnsubscribeAppStateChanges() {
            if (appStateObserverToken != null) {
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<AppRunStateChangedMessage>(appStateObserverToken);
                appStateObserverToken = null;
            }
        }
        
        /// <summary>
        /// Only WillResignActive acts. It cancels the shared source once an upload has started on
        /// this screen, and again on each later resign, since the token is never cleared.
        /// </summary>
        void appStateChanged(AppRunStateChangedMessage message) {
            switch (message.RunState) {
                case AppRunState.WillEnterForeground:
                    break;
                case AppRunState.WillResignActive:
                    if (_updateCancellationToken.HasValue) {
                        _cancellationSource.Cancel();
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
