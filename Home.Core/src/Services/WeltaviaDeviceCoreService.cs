/*
 * Keeps track of the one BLE product the app is connected to. Connect attaches two handlers to the
 * product's state events and awaits EstablishAsync. If the product reaches Ready, it is wrapped
 * with its stored info into CurrentConnectedDevice. Disconnect waits in 500 ms steps before
 * tearing the link down, and CancelDelayedDisconnect stops that wait through the shared
 * cancellation source. When a product goes Idle, one handler clears the current device, publishes
 * a DisconnectMessage and cancels any pending delayed disconnect, while the other passes each
 * state change on to this service's subscribers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ComLib;
using Home.Core.Models.Messages;
using Home.Core.Services.Interfaces;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.Messenger;
using Home.Core.Models;

namespace Home.Core.Services
{
    public class WeltaviaDeviceCoreService : IWeltaviaDeviceCoreService
    {
        private readonly IMvxLog _log;
        private readonly IDeviceInfoCoreService _deviceInfoService;
        private readonly IAppStateCoreService _appStateCoreService;
        private readonly IMvxMessenger _messenger;

        /// <summary>
        /// Replaced on each Disconnect and set to null after a teardown. CancelDelayedDisconnect
        /// cancels whichever source is current at the time.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Backing delegate for the ConnectionStateChanged event, invoked from
        /// forwardConnectionStateChanged.
        /// </summary>
        private EventHandler<ConnectionStateChangedEventArgs> connectionStateChanged;

        public WeltaviaDevice CurrentConnectedDevice { get; private set; }

        public WeltaviaDeviceCoreService(
            IMvxLog log,
            IDeviceInfoCoreService deviceInfoService,
            IAppStateCoreService appStateCoreService,
            IMvxMessenger messenger
            )
        {
            _log = log;
            _deviceInfoService = deviceInfoService;
            _appStateCoreService = appStateCoreService;
            _messenger = messenger;

            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Handlers are kept by the service, whether or not a device is connected, and hear each
        /// product from the start of its Connect until it is Idle.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged
        {
            add
            {
                connectionStateChanged += value;
            }
            remove
            {
                connectionStateChanged -= value;
            }
        }

        /// <summary>
        /// Returns null when the product is null, is already Ready, does not end up Ready, or
        /// throws. Exceptions are logged and not rethrown. A product that is already Ready gets no
        /// handlers and is not made current.
        /// </summary>
        public async Task<WeltaviaDevice> Connect(IBleProduct product, int timeoutMillis)
        {
            WeltaviaDevice weltaviaDevice = null;

            try
            {
                if (product != null)
                {
                    if (product.ConnectionState != ConnectionState.Ready)
                    {
                        product.ConnectionStateChanged += ProductConnectionStateChanged;
                        product.ConnectionStateChanged += forwardConnectionStateChanged;
                        // default(CancellationToken) cannot be cancelled, so this await lasts as
                        // long as EstablishAsync takes.
                        CancellationToken ct = default(CancellationToken);
                        await product.EstablishAsync(ct);

                        // Only a product that ended up Ready is wrapped and made current. Any
                        // other end state leaves weltaviaDevice null, so the finally block
                        // detaches both handlers.
                        if (product.ConnectionState == ConnectionState.Ready)
                        {
                            weltaviaDevice = GebBleDeviceFromProduct(product);
                            CurrentConnectedDevice = weltaviaDevice;
                        }
                        else
                        {
                            product.ConnectionStateChanged -= ProductConnectionStateChanged;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.DebugException(ex.Message, ex);
            }
            finally
            {
                if (product != null && weltaviaDevice == null)
                {
                    // Detaches the state handlers only when no device was connected, so the Idle
                    // case in ProductConnectionStateChanged still fires for a connected product.
                    product.ConnectionStateChanged -= ProductConnectionStateChanged;
                    product.ConnectionStateChanged -= forwardConnectionStateChanged;
                }
            }

            return weltaviaDevice;
        }

        /// <summary>
        /// Acts only when a device is current. A new cancellation source is made for each call, so
        /// a cancel issued before this call does not stop this wait. Failures are logged and
        /// swallowed.
        /// </summary>
        public async Task Disconnect(int delayMillis)
        {
            try
            {
                if (CurrentConnectedDevice != null && CurrentConnectedDevice.BleProduct != null)
                {
                    cancellationTokenSource = new CancellationTokenSource();

                    await disconnectWithDelay(delayMillis, cancellationTokenSource.Token);
                }
                else
                {
                    _log.Debug("Disconnect failed, current device or product was null!");
                }
            }
            catch (Exception ex)
            {
                _log.DebugException("Disconnect failed", ex);
            }
        }

        public void CancelDelayedDisconnect()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Waits in whole 500 ms steps, so the delay rounds up. For example, 1200 ms runs three
        /// steps (1500 ms), and the last log line reads -300. A cancel is noticed at most one step
        /// late, and a delay of 0 or less tears down at once.
        /// </summary>
        private async Task disconnectWithDelay(int delayMillis, CancellationToken disconnectTaskCancellationToken)
        {
            int elapsed = 0;
            while (!disconnectTaskCancellationToken.IsCancellationRequested && elapsed < delayMillis)
            {
                await Task.Delay(500);
                elapsed += 500;
                _log.Debug($"--> Disconnect from  device in {delayMillis - elapsed}!");
            }

            if (!disconnectTaskCancellationToken.IsCancellationRequested)
            {
                disconnectImmediatly();
            }
            else
            {
                _log.Debug($"--> disconnect after delay canceled");
            }
        }

        /// <summary>
        /// Detaches the state handler before Teardown, so the Idle case of
        /// ProductConnectionStateChanged no longer runs for this product.
        /// forwardConnectionStateChanged stays attached and still passes the states on to
        /// subscribers.
        /// </summary>
        private void disconnectImmediatly()
        {
            try
            {
                if (CurrentConnectedDevice != null && CurrentConnectedDevice.BleProduct != null)
                {
                    _log.Debug("--> triggering disconnect immediatly!");

                    CurrentConnectedDevice.BleProduct.ConnectionStateChanged -= ProductConnectionStateChanged;
                    CurrentConnectedDevice.BleProduct.Teardown(default(CancellationToken));
                    CurrentConnectedDevice = null;
                    // With the source set to null, CancelDelayedDisconnect does nothing until the
                    // next Disconnect creates a new source.
                    cancellationTokenSource = null;
                }
                else
                {
                    _log.Debug("--> failed to disconnect immediatly. CurrentDevice or ble product was null!");
                }

            }
            catch (Exception ex)
            {
                _log.DebugException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Requires both a current device and a product still in Ready, so a current device whose
        /// product has left Ready reads false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return CurrentConnectedDevice != null && CurrentConnectedDevice.BleProduct.ConnectionState == ConnectionState.Ready;
            }
        }

        /// <summary>
        /// Unknown when nothing is connected. Otherwise it is the product's raw variant cast to the
        /// enum.
        /// </summary>
        public WeltaviaDeviceVariant ConnectedDeviceVariant
        {
            get
            {
                var result = WeltaviaDeviceVariant.Unknown;

                if (CurrentConnectedDevice != null && CurrentConnectedDevice.BleProduct != null)
                {
                    result = (WeltaviaDeviceVariant)CurrentConnectedDevice.BleProduct.DeviceVariant;
                }

                return result;
            }
        }

        private void ProductConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case ConnectionState.EstablishLink:
                    _log.Debug($"--> {GetType().Name}: EstablishLink");
                    break;
                case ConnectionState.DiscoveringServices:
                    _log.Debug($"--> {GetType().Name}: DiscoveringServices");
                    break;
                case ConnectionState.Initialize:
                    _log.Debug($"--> {GetType().Name}: Initialize");
                    break;
                case ConnectionState.Ready:
                    _log.Debug($"--> {GetType().Name}: Ready");
                    break;
                case ConnectionState.TearDownLink:
                    _log.Debug($"--> {GetType().Name}: TearDownLink");
                    break;
                // Clears the current device whichever product reported Idle, then detaches this
                // handler from that sender. Cancelling here ends any countdown started by
                // Disconnect, so the waiting loop stops instead of running out.
                case ConnectionState.Idle:
                    CurrentConnectedDevice = null;
                    ((IBleProduct)sender).ConnectionStateChanged -= ProductConnectionStateChanged;

                    _messenger.Publish(new DisconnectMessage(this));

                    CancelDelayedDisconnect();

                    _log.Debug($"--> {GetType().Name}: Idle");
                    break;
            }
        }

        /// <summary>
        /// Hands a product's state changes to this service's subscribers until the product is Idle.
        /// </summary>
        private void forwardConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.NewState == ConnectionState.Idle)
            {
                ((IBleProduct)sender).ConnectionStateChanged -= forwardConnectionStateChanged;
            }

            connectionStateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Passes whatever stored info the device-info service returns for the product's UUID, plus
        /// the app's current demo-mode flag. FromBleProduct uses that flag only when the info is
        /// null.
        /// </summary>
        private WeltaviaDevice GebBleDeviceFromProduct(IBleProduct bleProduct)
        {
            var configuredDeviceInfo = _deviceInfoService.GetDeviceInfo(bleProduct.Uuid);

            return WeltaviaDevice.FromBleProduct(bleProduct, configuredDeviceInfo, _appStateCoreService.AppState.IsDemoModeActive);
        }
    }
}
