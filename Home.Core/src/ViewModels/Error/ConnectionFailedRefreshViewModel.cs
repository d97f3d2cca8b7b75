/*
 * Handles the retry action after a failed connection to a stored device by running a short
 * Bluetooth scan and deciding where to go next. The retry command first asks for location
 * permission and returns to the first-start screen if it is refused. Otherwise it runs the scan
 * and a progress animation at the same time, both lasting SCAN_PERIOD. It then looks up the stored
 * device among the scan results by UUID or unique id. An unconnected match opens the connect
 * screen with that product; any other outcome shows a message, publishes an overlay-dismiss
 * message and clears IsScanning.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ComLib;
using Microsoft.AppCenter.Analytics;
using Helper.Extensions;
using Helper.Models.Localisation;
using Home.Core.Utils;
using MvvmCross.Core.ViewModels;
using NativeServices.Abstractions.Services;

namespace Home.Core.ViewModels.Error
{
    public class ConnectionFailedRefreshViewModel: BaseViewModel<Models.ConfiguredDeviceInfo>
    {
        public class Param
        {
            public IBleProduct Product { get; set; }
            public Models.ConfiguredDeviceInfo DeviceInfo { get; set; }
        }

        /// <summary>
        /// Milliseconds shared by the scan and the progress animation; with 500 ms steps, 2000
        /// gives four progress updates.
        /// </summary>
        private const int SCAN_PERIOD = 2000;

        private IDeviceService _deviceService;
        private IPermissionService _permissionService;
        private IBleProductManager _bleProductManager;
        private Models.ConfiguredDeviceInfo _currentDeviceInfo;

        /// <summary>
        /// Starts full, so the bar looks complete until a retry resets it to zero.
        /// </summary>
        private float _scanProgress = 1f;
        private bool  _isScanning   = false;
        private LocalizableString _infoText = LocalizableString.Empty;

        public IMvxAsyncCommand RetryCommand { get; private set; }

        public ConnectionFailedRefreshViewModel(
            IDeviceService deviceService,
            IPermissionService permissionService,
            IBleProductManager bleProductManager)
        {
            _deviceService      = deviceService;
            _permissionService  = permissionService;
            _bleProductManager  = bleProductManager;
            //
            RetryCommand        = new MvxAsyncCommand(() => CheckDeviceAvailabilityAndContinue());
            InfoText            = Loca["_key_connection_failed_screen_text_1"];
        }

        /// <summary>
        /// Prepare must run before RetryCommand executes, because the device lookup reads
        /// _currentDeviceInfo's GUID and DeviceUniqueId.
        /// </summary>
        public override void Prepare(Models.ConfiguredDeviceInfo parameter)
        {
            _currentDeviceInfo = parameter;
        }

        public float ScanProgress
        {
            get { return _scanProgress; }
            set { SetProperty(ref _scanProgress, value); }
        }

        public bool IsScanning
        {
            get { return _isScanning; }
            set { SetProperty(ref _isScanning, value); }
        }

        public LocalizableString InfoText
        {
            get { return _infoText; }
            set { SetProperty(ref _infoText, value); }
        }

        private async Task CheckDeviceAvailabilityAndContinue()
        {
            bool canContinue = await this.RequestLocationPermission(_deviceService, _permissionService, DialogService, Loca, false);
            // The counter goes up whether or not permission was granted.
            AppDataCoreService.LocationPermissionRequestCount++;
            if (!canContinue)
            {
                await NavigationService.Navigate<FirstStartViewModel>();
                return;
            }
            // The progress task is started but not awaited yet, so the animation runs during the
            // scan. Awaiting it afterwards lets the bar reach 1 before any dialog or navigation.
            Task _scanProgressTask = updateScanProgress(SCAN_PERIOD);
            IsScanning = true;
            await refreshAvailableDevices(SCAN_PERIOD);
            await _scanProgressTask;

            IBleProduct foundProduct = null;
            // With an empty or null list, foundProduct stays null and the not-reachable message is
            // shown.
            if (_bleProductManager.BleProductList != null && _bleProductManager.BleProductList.Count > 0)
            {
                foundProduct = productForOneOfTheIDs(_currentDeviceInfo.GUID ,_currentDeviceInfo.DeviceUniqueId);
            }

            // A match found after cancellation is treated the same as no match.
            if (!_wasCanceled && foundProduct != null)
            {
                if (!foundProduct.Flags.Connected)
                {
                    ConnectToDeviceViewModel.Param connectToDeviceParam = new ConnectToDeviceViewModel.Param();
                    connectToDeviceParam.DeviceInfo = _currentDeviceInfo;
                    connectToDeviceParam.Product = foundProduct;

                    await NavigationService.Navigate(typeof(ConnectToDeviceViewModel), connectToDeviceParam);
                }
                else
                {
                    await DialogService.ShowMessage(Loca["_key_error"].Value, Loca["_key_device_already_connected"].Value, Loca["_key_button_ok"].Value);
                    Messenger.Publish(new Models.DismissOverlayMessage(this));
                    IsScanning = false;
                }
            }
            else
            {
                await DialogService.ShowMessage(Loca["_key_not_reachable"].Value, Loca["_key_device_not_in_proximity"].Value, Loca["_key_button_ok"].Value);
                Messenger.Publish(new Models.DismissOverlayMessage(this));
                IsScanning = false;
            }
            _scanProgressTask = null;
        }

        private async Task refreshAvailableDevices(int scanPeriod)
        {
            // The list is cleared first so that only devices seen during this scan window can
            // match.
            _bleProductManager.Clear();
            _bleProductManager.StartScan();
            await Task.Delay(scanPeriod);
            _bleProductManager.StopScan();
        }

        private async Task updateScanProgress(int scanPeriod)
        {
            ScanProgress                    = 0.0f;
            //
            const float pieceSize           = 500.0f;
            // For 2000 ms each step adds 500/2000 = 0.25 and there are 4 steps, so the bar goes
            // 0.25, 0.5, 0.75, 1.0 with a 500 ms wait after each. For 1800 ms there are 3 steps of
            // about 0.278, and the last line then jumps to 1.
            float pieceProgressAddValue     = pieceSize / scanPeriod;
            int numberOfPieces              = (int)(scanPeriod / pieceSize);
            //
            for (int iPiece = 1; iPiece <= numberOfPieces; iPiece++)
            {
                // Logs the value from before this step's update.
                this.Log(string.Format("--> ScanProgress: {0}", ScanProgress), "updateScanProgress");
                ScanProgress = pieceProgressAddValue * iPiece;
                await Task.Delay((int)pieceSize);
            }
            // Forces the bar to full even when the period is not a multiple of the step size.
            ScanProgress = 1.0f;
            this.Log(string.Format("--> ScanProgress: {0} - Done!", ScanProgress), "updateScanProgress");
        }

        private IBleProduct productForOneOfTheIDs(string uuid, uint? deviceUniqueId)
        {
            // SingleOrDefault throws if more than one scanned product matches, for example one by
            // UUID and another by unique id.
            if(deviceUniqueId != null)
                return _bleProductManager.BleProductList.Cast<IBleProduct>().SingleOrDefault(i => i.Uuid.Equals(uuid) || i.DeviceUniqueId == deviceUniqueId);
            else   
                return _bleProductManager.BleProductList.Cast<IBleProduct>().SingleOrDefault(i => i.Uuid.Equals(uuid));
        }
    }
}
