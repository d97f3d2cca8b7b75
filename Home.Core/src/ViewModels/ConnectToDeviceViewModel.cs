/*
 * Drives the screen that connects to a chosen device and then routes the user to the next screen
 * based on the result. Prepare stores the Param, ViewAppearing subscribes to the product's
 * connection-state events, and ConnectToDeviceCommand runs connectToDevice. That method syncs app
 * data, connects, and then opens one of several screens: firmware recovery, product password,
 * dashboard, connection failed or device not found. Connection-state events and the connect steps
 * both raise ConnectProgress. Each exit path detaches the event handler, and Cancel stops the sync
 * and disconnects.
 */
using System;
using System.Threading.Tasks;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.ViewModels;
using Home.Core.ViewModels.DeviceSetup;
using Home.Core.ViewModels.Error;
using Helper.Extensions;
using Home.Core.ViewModels.Gam;
using ComLib;
using MvvmCross.Platform;
using Home.Core.ViewModels.FirmwareUpdate;
using System.Threading;
using System.Collections.Generic;

namespace Home.Core.ViewModels
{
    public class ConnectToDeviceViewModel : BaseConnectedViewModel<ConnectToDeviceViewModel.Param>
    {
        /// <summary>
        /// Five steps of 0.2 reach 1.0. The sync step plus DiscoveringServices, EstablishLink and
        /// Ready give 0.8, and Initialize then sets the value to 1 directly.
        /// </summary>
        private const float CONNECT_PROGRESS_INCREMENT = 0.2f;

        private IAppDataSyncCoreService _appDataSyncService;
        private Param _param;
        /// <summary>
        /// One source per instance, created in the constructor. Its token is handed to the app-data
        /// sync, so calling Cancel can stop a sync that is still running.
        /// </summary>
        private CancellationTokenSource _cancelationSource;
        private CancellationToken _cancelationToken;
        private float _connectProgress;
        private bool _connectionSuccess;

        public static ConnectToDeviceViewModel Create()
        {
            return new ConnectToDeviceViewModel(Mvx.Resolve<IAppDataSyncCoreService>());
        }

        protected override bool ManagesDisconnects { get { return true; } }

        public ConnectToDeviceViewModel(IAppDataSyncCoreService appDataSyncService)
        {
            _appDataSyncService = appDataSyncService;
            
            _cancelationSource = new CancellationTokenSource();
            _cancelationToken = _cancelationSource.Token;

            ConnectToDeviceCommand = new MvxAsyncCommand(connectToDevice);
        }

        /// <summary>
        /// Must run before DeviceInfo, ViewAppearing or the command is used, because they all
        /// dereference _param without a null check.
        /// </summary>
        public override void Prepare(Param parameter)
        {
            _param = parameter;
        }

        public ConfiguredDeviceInfo DeviceInfo { get { return _param.DeviceInfo; } }

        public IMvxAsyncCommand ConnectToDeviceCommand { get; private set; }

        /// <summary>
        /// A null Product goes straight to device-not-found. Otherwise app data is synced first,
        /// then the device is either sent to recovery or connected, and the outcome chooses which
        /// screen to open.
        /// </summary>
        private async Task connectToDevice()
        {
            var bleProduct = _param.Product;
            if (bleProduct != null)
            {
                await SyncDeviceData();

                incrementConnectProgress();

                // A device in recovery mode is not connected. The progress bar is filled across
                // two 500 ms pauses before the firmware recovery screen opens.
                if(bleProduct.IsInRecoveryMode)
                {
                    await Task.Delay(500);
                    ConnectProgress = 1f;
                    await Task.Delay(500);
                    await loadRecoveryScreen();
                    return;
                }

                var weltaviaDevice = await WeltaviaDeviceCoreService.Connect(bleProduct, 5000);

                // If the user cancelled while Connect was awaited, the link that may have been
                // made is dropped and no screen is opened.
                if (_wasCanceled)
                {
                    await WeltaviaDeviceCoreService.Disconnect();
                    return;
                }
                
                if (WeltaviaDeviceCoreService.IsConnected)
                {
                    // success!
                    ConnectionSuccess = true;
                    // Detached here so that later state events, such as Idle, cannot start the
                    // failure screen after a successful connect.
                    _param.Product.ConnectionStateChanged -= ConnectionStateChanged;
                    await Task.Delay(100);

                    // if the device use a passwod, go to password ViewModel
                    string disposablePassword = await CurrentConnectedDevice?.DataPoints?.GetDevicePassword();

                    // The password screen is shown only when the device reports a non-empty
                    // password whose GetHashCode differs from the stored PassHash. Otherwise the
                    // dashboard opens.
                    if (!string.IsNullOrEmpty(disposablePassword) && disposablePassword.GetHashCode() != _param.DeviceInfo.PassHash)
                    {
                        await loadProductPasswordView(disposablePassword, CurrentConnectedDevice?.DeviceInfo);
                    }
                    else
                    {
                        // else go directly to dashboard
                        await loadDashboard();
                    }
                }
                else
                {
                    await showConnectionFailed();
                }
            }
            else
            {
                await showDeviceNotFound();
            }
        }

        private async Task SyncDeviceData()
        {

            // A failed sync is only logged. The connection attempt goes on either way.
            bool syncSuccess = await _appDataSyncService.SyncAppDataWithServer(_param.DeviceInfo.DeviceSeries,_cancelationToken);

            if (!syncSuccess)
                this.Log($"Sync and Fallback Failed for device {_param.DeviceInfo.BleDeviceName} ({_param.DeviceInfo.DeviceSeries})");
        }

        public float ConnectProgress
        {
            get => _connectProgress;
            set => this.SetProperty(ref _connectProgress, value);
        }
        public bool ConnectionSuccess
        {
            get => _connectionSuccess;
            set => this.SetProperty(ref _connectionSuccess, value);
        }

        private async Task loadProductPasswordView(string devicePassword, ConfiguredDeviceInfo configuredDeviceInfo)
        {
            if (_wasCanceled) return;

            // The password screen receives loadDashboardTask as its continuation, so the dashboard
            // opens once it finishes.
            var param = new ProductPasswordViewModel.Param(devicePassword, (deviceInfo) => loadDashboardTask(deviceInfo), configuredDeviceInfo);
            await NavigationService.Navigate<ProductPasswordViewModel, ProductPasswordViewModel.Param>(param);
        }

        /// <summary>
        /// Runs loadDashboard on the thread pool and returns that task to the password screen's
        /// callback.
        /// </summary>
        private Task loadDashboardTask(ConfiguredDeviceInfo deviceInfo) => Task.Run(() => loadDashboard());

        private async Task loadDashboard()
        {
            if (!_wasCanceled)
            {
                // The overlay is dismissed and then given 100 ms before the dashboard is pushed.
                Messenger.Publish(new DismissOverlayMessage(this));

                await Task.Delay(100);

                await NavigationService.Navigate<DashboardViewModel>();
            }

            // Detaches even when cancelled, so the handler never outlives the attempt.
            _param.Product.ConnectionStateChanged -= ConnectionStateChanged;
        }
    

        private async Task loadRecoveryScreen()
        {
            if (!_wasCanceled)
            {
                // The order differs by platform: iOS closes this screen before navigating, while
                // Android navigates first and closes afterwards.
                if(isIOS)
                    await NavigationService.Close(this);

                await NavigationService.Navigate<FirmwareRecoveryViewModel, List<IBleProduct>>(new List<IBleProduct>() { _param.Product });

                if(isAndroid)
                    await NavigationService.Close(this);
            }

            _param.Product.ConnectionStateChanged -= ConnectionStateChanged;
        }

        /// <summary>
        /// Reached from the connect path and from the Idle state event. The link is dropped before
        /// the failure screen opens.
        /// </summary>
        private async Task showConnectionFailed()
        {
            if (!_wasCanceled) {
                await WeltaviaDeviceCoreService.Disconnect();

                if(isIOS)
                    await NavigationService.Close(this);

                await NavigationService.Navigate<ConnectionFailedRefreshViewModel, ConfiguredDeviceInfo>(_param.DeviceInfo);

                if (isAndroid)
                    await NavigationService.Close(this);
            }

            _param.Product.ConnectionStateChanged -= ConnectionStateChanged;
        }

        private async Task showDeviceNotFound()
        {
            if (!_wasCanceled)
            {
                await WeltaviaDeviceCoreService.Disconnect();

                if (isIOS)
                    await NavigationService.Close(this);

                await NavigationService.Navigate<DeviceNotFoundViewModel>();

                if(isAndroid)
                    await NavigationService.Close(this);
            }

            // Product is null on this path when connectToDevice found no device, so detaching
            // needs the check.
            if (_param.Product != null)
                _param.Product.ConnectionStateChanged -= ConnectionStateChanged;
        }

        /// <summary>
        /// Cancels the sync token and starts a disconnect on a background task without awaiting it.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            _cancelationSource.Cancel();
            _ = Task.Run(() => WeltaviaDeviceCoreService.Disconnect());
        }

        public override void ViewAppearing()
        {
            // Subscribed on each appearance. The exit paths that remove it keep a second
            // appearance from leaving two handlers attached.
            if (_param.Product != null)
                _param.Product.ConnectionStateChanged += ConnectionStateChanged;
        }

        /// <summary>
        /// Maps link states to progress. The three intermediate states each add 0.2, and Initialize
        /// fills the bar.
        /// </summary>
        private void ConnectionStateChanged(object sender, ComLib.ConnectionStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case ConnectionState.DiscoveringServices:
                    incrementConnectProgress();
                    break;
                case ConnectionState.Ready:
                    incrementConnectProgress();
                    break;
                case ConnectionState.EstablishLink:
                    incrementConnectProgress();
                    break;
                case ConnectionState.Initialize:
                    ConnectProgress = 1;
                    break;
                case ConnectionState.Idle:
                    // Idle ends the attempt. The handler detaches from the sender so repeated events
                    // do not queue several failure screens.
                    _ = Task.Run(showConnectionFailed);
                    ((IBleProduct)sender).ConnectionStateChanged -= ConnectionStateChanged; ;
                    break;
            }
        }

        private void incrementConnectProgress()
        {
            ConnectProgress += CONNECT_PROGRESS_INCREMENT;
        }

        /// <summary>
        /// Filled by the caller before navigation. Product may be null, which selects the
        /// device-not-found path.
        /// </summary>
        public class Param
        {
            public IBleProduct Product { get; set; }
            public ConfiguredDeviceInfo DeviceInfo { get; set; }
        }
    }
}
