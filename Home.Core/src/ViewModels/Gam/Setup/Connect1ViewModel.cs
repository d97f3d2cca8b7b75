/*
 * Drives a pairing screen that scans a QR code, turns its text into device pairing parameters and
 * moves on to the next step. Camera permission is requested first, and the view is told to create
 * and start the scanner only when it is granted. Each scan result comes in through
 * NewQRResultCommand and is parsed, or replaced by fixed demo values, into _nextScreenParam, which
 * connectToCurDevice later passes to Connect2ViewModel. Connecting, manual fallback and cancel
 * each raise StopQRScan before leaving, and a failed parse shows an error dialog instead of
 * navigating.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Helper.Models.Localisation;
using Home.Core.Utils;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using NativeServices.Abstractions.Services;

namespace Home.Core.ViewModels.Gam.Setup
{
    public class Connect1ViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by each scan result and read at navigation, so ConnectToDeviceCommand run before any
        /// successful scan navigates with null.
        /// </summary>
        private Connect2ViewModel.Param _nextScreenParam;
        private IPermissionService _permissionService;
        private bool _qrParseSuccess = false;
        /// <summary>
        /// Payload after '?' must be 4 + 1 + 7 + 1 + 4 = 17 characters: the two-part device field,
        /// the product number, the code and two dashes.
        /// </summary>
        private const int PAYLOAD_EXPECTED_LENGTH = 17;
        private const int DEVICE_SERIES_LENGTH = 2;
        private const int DEVICE_VARIANT_LENGTH = 2;
        private const int PRODUCT_NUMBER_LENGTH = 7;
        private const int CODE_LENGTH = 4;

        /// <summary>
        /// Raised for the view only after camera permission is granted.
        /// </summary>
        public MvxInteraction CreateQRViewAndStartScan { get; set; }
        public MvxInteraction StopQRScan { get; set; }

        public Connect1ViewModel(IPermissionService permissionService)
        {
            _permissionService = permissionService;
            RequestPermissionAndCreateQRView = new MvxAsyncCommand(requestPermissionAndCreateQRView);
            ConnectToDeviceCommand = new MvxAsyncCommand(connectToCurDevice);
            ManuallyConnectToDeviceCommand = new MvxAsyncCommand(manuallyConnectToCurDevice);
            NewQRResultCommand = new MvxCommand<string>(newQRResult);
            CreateQRViewAndStartScan = new MvxInteraction();
            StopQRScan = new MvxInteraction();
        }

        public IMvxAsyncCommand RequestPermissionAndCreateQRView { get; private set; }
        private async Task requestPermissionAndCreateQRView()
        {
            var hasPermission = await requestCameraPermission();
            if (hasPermission)
            {
                CreateQRViewAndStartScan.Raise();
            }
        }

        public IMvxCommand<string> NewQRResultCommand { get; private set; }
        private void newQRResult(string result)
        {
            // Null results are ignored without touching the previous parse state.
            if (result is null)
            {
                return;
            }

            Log.Trace("-----------> Result: " + result);
            _nextScreenParam = null;
            // In demo mode any non-null scan is accepted and mapped to fixed zero values.
            if (AppStateCoreService.AppState.IsDemoModeActive)
            {
                _nextScreenParam = new Connect2ViewModel.Param(0, 0, 0, "demo_pairing_code");
            }
            else
            {
                _nextScreenParam = parseQRResult(result);
            }
            QRParseSuccess = _nextScreenParam != null;
            if (QRParseSuccess)
            {
                // Success navigates straight away, so the user never presses a connect button
                // after a good scan.
                InvokeOnMainThread(async () =>
                    await connectToCurDevice());
                return;
            }

            InvokeOnMainThread(async () =>
                await DialogService.ShowMessage(Loca["_key_error"].Value, Loca["_key_invalid_qr_code"].Value,
                Loca["_key_button_ok"].Value, null));
        }

        public bool QRParseSuccess
        {
            get => _qrParseSuccess;
            set
            {
                // Description is raised as well, so bindings on it refresh whenever the parse
                // outcome changes.
                SetProperty(ref _qrParseSuccess, value);
                RaisePropertyChanged(() => Description);
            }
        }

        public LocalizableString Description => Loca["_key_connect_screen_1_text_1"];

        public IMvxAsyncCommand ConnectToDeviceCommand { get; private set; }

        private async Task connectToCurDevice()
        {
            StopQRScan.Raise();
            await NavigationService.Navigate(typeof(Connect2ViewModel), _nextScreenParam);
        }

        public IMvxAsyncCommand ManuallyConnectToDeviceCommand { get; private set; }

        private async Task manuallyConnectToCurDevice()
        {
            StopQRScan.Raise();
            await NavigationService.Navigate(typeof(ConnectFallbackViewModel));
        }

        public override void Cancel()
        {
            StopQRScan.Raise();
            base.Cancel();
        }

        private Connect2ViewModel.Param parseQRResult(string result)
        {
            Connect2ViewModel.Param param = null;
            string[] parts = result.Split('?');
            // Anything with no '?', or with more than one, is rejected before further splitting.
            if (parts.Length == 2 && parts[1].Length == PAYLOAD_EXPECTED_LENGTH)
            {
                parts = parts[1].Split('-');
                if (parts.Length == 3)
                {
                    // The length check keeps the two Substring calls within range.
                    if (!string.IsNullOrEmpty(result[0].ToString()) &&
                        parts[0].Length >= DEVICE_SERIES_LENGTH + DEVICE_VARIANT_LENGTH)
                    {
                        string serial = parts[0].Substring(0, DEVICE_SERIES_LENGTH);
                        string variant = parts[0].Substring(DEVICE_SERIES_LENGTH, DEVICE_VARIANT_LENGTH);
                        string productnumber = parts[1];
                        string code = parts[2];
                        if (serial.Length == DEVICE_SERIES_LENGTH && variant.Length == DEVICE_VARIANT_LENGTH &&
                            productnumber.Length == PRODUCT_NUMBER_LENGTH && code.Length == CODE_LENGTH)
                        {
                            int dev_serial = -1, dev_variant = -1, dev_productnumber = -1;
                            try
                            {
                                // Series is read as hex and the variant as decimal, e.g.
                                // "x?0A03-1234567-AB12" gives series 10, variant 3, product
                                // 1234567 and code "AB12".
                                dev_serial = int.Parse(serial, NumberStyles.HexNumber);
                                dev_variant = int.Parse(variant);
                                dev_productnumber = int.Parse(productnumber);
                                param = new Connect2ViewModel.Param(dev_serial, dev_variant, dev_productnumber, code);
                            }
                            catch (Exception exc)
                            {
                                Log.DebugException(exc.Message, exc);
                            }
                        }
                    }
                }
            }
            return param;
        }

        private async Task<bool> requestCameraPermission()
        {
            // The final flag is true only on the very first request in the stored app data, so
            // later requests can behave differently.
            var result = AppDataCoreService.CameraPermissionRequestCount == 0
                ? await ViewModelExtension.RequestCameraPermission(this, _permissionService, DialogService, Loca, true)
                : await ViewModelExtension.RequestCameraPermission(this, _permissionService, DialogService, Loca, false);
            // Counted on every call, whether permission was granted or not.
            AppDataCoreService.CameraPermissionRequestCount++;
            return result;
        }
    }
}
