/*
 * Start-screen view model that lists configured devices and guards every device action behind the
 * same checks. Each action checks Bluetooth permission first, then whether Bluetooth is on, and
 * only then location permission. Only after all three does it scan, open an overlay screen, or
 * show a dialog. Messenger messages, changes to the device info collection and changes to the BLE
 * product list all end in refreshDeviceList. That raises property-changed for the bound list, and
 * the list is rebuilt by matching each configured device to a live BLE product. Subscriptions are
 * made in the constructor and removed once the view finishes for good.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ComLib;
using Home.Core.Models;
using Home.Core.Utils;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;
using NativeServices.Abstractions.Services;
using Home.Core.ViewModels.Menu;
using MvvmCross.Platform.Core;
using Helper.Models.Localisation;

namespace Home.Core.ViewModels
{
    public class FirstStartViewModel : BaseViewModel
    {
        /// <summary>
        /// Scan length in milliseconds, passed through RefreshDevicesAvailabilityCommand to
        /// Task.Delay, so each rescan after an error dialog lasts two seconds.
        /// </summary>
        public const int SCAN_TIME = 2000;

        /// <summary>
        /// Tokens are kept only so removeObservers can unsubscribe the exact handlers that
        /// addObservers registered.
        /// </summary>
        private MvvmCross.Plugins.Messenger.MvxSubscriptionToken _deleteDeviceToken;
        private MvvmCross.Plugins.Messenger.MvxSubscriptionToken _appModeChangedToken;
        private MvvmCross.Plugins.Messenger.MvxSubscriptionToken _deleteModeChangedToken;
        private MvvmCross.Plugins.Messenger.MvxSubscriptionToken _refreshDeviceListToken;

        private IDeviceService _deviceService;
        private IPermissionService _permissionService;

        public FirstStartViewModel(
            IDeviceService deviceService,
            IPermissionService permissionService)
        {
            _deviceService = deviceService;
            _permissionService = permissionService;
            // Subscriptions start as soon as the view model exists, before any view is attached.
            addObservers();

            RefreshDevicesAvailabilityCommand = new MvxAsyncCommand<int>(refreshDeviceAvailabilityCommand);
            ShowMenuCommand = new MvxAsyncCommand(showMenu);
            AddDeviceCommand = new MvxAsyncCommand(addDevice);
            ToggleDeleteButtonCommand = new MvxCommand(toggleDeleteButton);
            ItemSelectedCommand = new MvxAsyncCommand<ConfiguredDeviceInfo>(itemSelected);
        }

        /// <summary>
        /// Subscriptions are removed when the view is destroyed for good; the finalizer removes
        /// them again as a last step.
        /// </summary>
        ~FirstStartViewModel()
        {
            removeObservers();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A view that is only being recreated keeps this view model and its subscriptions.
            if (viewFinishing)
            {
                removeObservers();
            }
            base.ViewDestroy(viewFinishing);
        }

        public IMvxAsyncCommand<int> RefreshDevicesAvailabilityCommand { get; private set; }

        /// <summary>
        /// Checks run in a fixed order, and only the first branch that applies acts. A missing
        /// Bluetooth permission shows a dialog. If Bluetooth is on and devices are configured, a
        /// scan runs once location permission is granted. If Bluetooth is off, the user is prompted
        /// and the list is refreshed. If Bluetooth is on but nothing is configured, the request is
        /// only logged.
        /// </summary>
        private async Task refreshDeviceAvailabilityCommand(int scanPeriod)
        {
            if (await this.HasBluetoothPermission(_permissionService) == false)
            {
                await showBluetoothPermissionMissing();
            }
            else
            {
                // Check BluetoothState
                if (_bleProductManager.IsBluetoothEnabled && ConfiguredDevicesAvailable)
                {
                    if (await RequestLocationPermission())
                    {
                        await refreshAvailableDevices(scanPeriod);
                    }
                }
                // Display EnableBLE Dialog
                else if (_bleProductManager.IsBluetoothEnabled == false)
                {
                    showEnableBluetoothError();
                    // Refreshing here marks every device unreachable, because ConfiguredDevices
                    // sets IsReachable only while Bluetooth is enabled.
                    refreshDeviceList();
                }
                else
                {
                    Log.Debug("No devices configured yet, ignoring scan request.");
                }
            }
        }

        private async Task refreshAvailableDevices(int scanPeriod)
        {
            // The manager is cleared and scanning starts, then scanning stops after scanPeriod
            // milliseconds. With SCAN_TIME that is a 2000 ms window. The bound list is refreshed
            // only after StopScan, so it reflects what the scan produced.
            _bleProductManager.Clear();
            _bleProductManager.StartScan();
            await Task.Delay(scanPeriod);
            _bleProductManager.StopScan();

            refreshDeviceList();
        }

        public IMvxAsyncCommand ShowMenuCommand { get; private set; }

        private async Task showMenu()
        {
            await NavigationService.Navigate<MenuViewModel>();
        }

        public IMvxAsyncCommand AddDeviceCommand { get; private set; }

        /// <summary>
        /// Adding a device runs the same permission and Bluetooth checks as a refresh, but it does
        /// not need any configured devices.
        /// </summary>
        private async Task addDevice()
        {
            // Check BluetoothState
            if (await this.HasBluetoothPermission(_permissionService) == false)
            {
                await showBluetoothPermissionMissing();
            }
            else if (_bleProductManager.IsBluetoothEnabled)
            {
                if (await RequestLocationPermission())
                {
                    await showDeviceScan();
                }
            }
            // Display EnableBLE Dialog
            else
            {
                showEnableBluetoothError();
            }
        }

        private async Task showDeviceScan()
        {
            // The scan view model is passed as the parameter of BlurOverlayViewModel, which
            // presents it over the current screen.
            await NavigationService.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), DeviceScanViewModel.Create());
        }

        public IMvxAsyncCommand<ConfiguredDeviceInfo> ItemSelectedCommand { get; private set; }

        /// <summary>
        /// IsReachable comes from the last ConfiguredDevices evaluation, so the product is looked
        /// up again here. A product that has vanished since then and an unreachable item both lead
        /// to the same not-reachable dialog. A product that is already connected gets its own error
        /// instead.
        /// </summary>
        private async Task itemSelected(ConfiguredDeviceInfo selectedItem)
        {
            // Check BluetoothState
            if (await this.HasBluetoothPermission(_permissionService) == false)
            {
                await showBluetoothPermissionMissing();
            }
            else if (_bleProductManager.IsBluetoothEnabled)
            {
                if (selectedItem.IsReachable)
                {
                    var product = ProductForDeviceInfo(selectedItem);

                    if (product != null)
                    {
                        if (product.Flags.Connected)
                        {
                            await showDeviceAlreadyConnectedError();
                        }
                        else
                        {
                            // The connect view model is prepared with both the live product and
                            // the stored device info before it is handed to the overlay.
                            var viewModel = ConnectToDeviceViewModel.Create();
                            viewModel.Prepare(new ConnectToDeviceViewModel.Param
                            {
                                Product = product,
                                DeviceInfo = selectedItem
                            });

                            await NavigationService.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), viewModel);
                        }
                    }
                    else
                    {
                        await showDeviceNotReachableError();
                    }
                }
                else
                {
                    await showDeviceNotReachableError();
                }
            }
            // Display EnableBLE Dialog
            else
            {
                showEnableBluetoothError();
            }
        }

        public IMvxCommand ToggleDeleteButtonCommand { get; private set; }

        private bool _isDeleteModeActive;

        /// <summary>
        /// The toggle does not change IsDeleteModeActive itself. That happens only when a
        /// DeleteModeChangedMessage arrives and deleteModeChanged copies its IsActive value.
        /// </summary>
        private void toggleDeleteButton()
        {
            Messenger.Publish(new ToggleDeleteButtonMessage(this));
        }

        private void deleteModeChanged(bool isActive)
        {
            IsDeleteModeActive = isActive;
        }

        public bool IsDeleteModeActive
        {
            get { return _isDeleteModeActive; }

            set { SetProperty(ref _isDeleteModeActive, value); }
        }

        public bool ConfiguredDevicesAvailable
        {
            get { return DeviceInfoCoreService.ConfiguredDevicesForCurrentAppModeAvailable; }
        }

        public List<ConfiguredDeviceInfo> ConfiguredDevices
        {
            // Each read builds a new list but updates the shared device info objects in place.
            // Status flags are exclusive in the order error, warning, info. For example, Error
            // false with Warning and Info both true gives HasWarning true and HasInfo false. A
            // product in recovery mode counts as an error, and a device with no matching product
            // gets every flag false.
            get
            {
                var list = new List<ConfiguredDeviceInfo>();

                foreach (var item in DeviceInfoCoreService.DeviceInfos)
                {
                    var deviceInfo = item.Value;
                    var product = ProductForDeviceInfo(deviceInfo);
                    deviceInfo.IsReachable = product != null && _bleProductManager.IsBluetoothEnabled;
                    deviceInfo.IsConnected = product != null && product.Flags.Connected;
                    deviceInfo.HasError = product != null && product.Flags != null && (product.Flags.Error || product.IsInRecoveryMode);
                    deviceInfo.HasWarning = product != null && product.Flags != null && product.Flags.Warning && !deviceInfo.HasError;
                    deviceInfo.HasInfo = product != null && product.Flags != null && product.Flags.Info && !deviceInfo.HasWarning && !deviceInfo.HasError;

                    // Statuses are updated for every device, but only devices whose demo flag
                    // matches the current demo mode are returned.
                    if (deviceInfo.IsDemoModeDevice == AppState.IsDemoModeActive)
                    {
                        list.Add(deviceInfo);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// The device's GUID is tried first. The DeviceUniqueId, converted to a string, is used
        /// only when the GUID finds no product.
        /// </summary>
        IBleProduct ProductForDeviceInfo(ConfiguredDeviceInfo deviceInfo)
        {
            var result = productForUUID(deviceInfo.GUID);

            if (result == null)
            {
                if (deviceInfo.DeviceUniqueId.HasValue)
                {
                    result = productForUUID(deviceInfo.DeviceUniqueId.Value.ToString());
                }
            }

            return result;
        }

        private IBleProduct productForUUID(string uuid)
        {
            // A product matches when either its Uuid or its DeviceUniqueId string equals the given
            // value. SingleOrDefault returns null when nothing matches and throws
            // InvalidOperationException when two or more products match.
            return _bleProductManager.BleProductList.Cast<IBleProduct>().SingleOrDefault(i => i.Uuid.Equals(uuid) || (i.DeviceUniqueId != null && i.DeviceUniqueId.Value.ToString().Equals(uuid)));
        }

        /// <summary>
        /// The manager is resolved from the container on every access rather than stored, so each
        /// use calls Mvx.Resolve.
        /// </summary>
        IBleProductManager _bleProductManager => Mvx.Resolve<IBleProductManager>();

        private void refreshDeviceList()
        {
            // Raising both names makes bindings re-read ConfiguredDevices, which recomputes every
            // device's status flags.
            RaisePropertyChanged(nameof(ConfiguredDevicesAvailable));
            RaisePropertyChanged(nameof(ConfiguredDevices));
        }

        /// <summary>
        /// Only the first request, made while the stored count is 0, passes true; every later
        /// request passes false. The count grows after every call, whatever the result. For
        /// example, the first call passes true and sets the count to 1, and the second passes false
        /// and sets it to 2.
        /// </summary>
        private async Task<bool> RequestLocationPermission()
        {
            bool requestPermission = false;

            if (AppDataCoreService.LocationPermissionRequestCount == 0)
            {
                requestPermission = await this.RequestLocationPermission(_deviceService, _permissionService, DialogService, Loca, true);
            }
            else
            {
                requestPermission = await this.RequestLocationPermission(_deviceService, _permissionService, DialogService, Loca, false);
            }

            AppDataCoreService.LocationPermissionRequestCount++;

            return requestPermission;
        }

        private async Task showBluetoothPermissionMissing()
        {
            // When ShowMessage returns true, which the code treats as the settings button, the app
            // settings are opened through the main-thread dispatcher.
            if (await DialogService.ShowMessage(Loca[LocaKeys._key_permission_denied].Value, Loca[LocaKeys._key_bluetooth_permission_missing_text].Value, Loca[LocaKeys._key_button_settings].Value, Loca[LocaKeys._key_button_ok].Value))
            {
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => _permissionService.OpenAppSettings());
            }
        }

        private void showEnableBluetoothError()
        {
            // Unlike the other dialogs, this one is not awaited, so callers carry on without
            // waiting for it to close.
            DialogService.ShowMessage(Loca[LocaKeys._key_activate_bluetooth].Value, Loca[LocaKeys._key_activate_bt_screen_text_1].Value, Loca[LocaKeys._key_button_ok].Value, null);
        }

        private async Task showDeviceAlreadyConnectedError()
        {
            await DialogService.ShowMessage(Loca[LocaKeys._key_error].Value, Loca[LocaKeys._key_device_already_connected].Value, Loca[LocaKeys._key_button_ok].Value, null);
            // After the dialog is dismissed, a rescan of SCAN_TIME milliseconds runs through the
            // command, so the permission and Bluetooth checks are repeated before scanning.
            await RefreshDevicesAvailabilityCommand.ExecuteAsync(SCAN_TIME);
        }

        private async Task showDeviceNotReachableError()
        {
            await DialogService.ShowMessage(Loca[LocaKeys._key_not_reachable].Value, Loca[LocaKeys._key_device_not_in_proximity].Value, Loca[LocaKeys._key_button_ok].Value, null);
            await RefreshDevicesAvailabilityCommand.ExecuteAsync(SCAN_TIME);
        }

        private void addObservers()
        {
            // Delete requests are handled on a thread-pool task that opens the delete overlay. The
            // other three messages only refresh or update delete-mode state.
            _deleteDeviceToken = Messenger.Subscribe<DeleteDeviceInfoMessage>(message => Task.Run(() => deleteDevice(message)));
            _appModeChangedToken = Messenger.Subscribe<AppModeChangedMessage>((message) => refreshDeviceList());
            _deleteModeChangedToken = Messenger.Subscribe<DeleteModeChangedMessage>((message) => deleteModeChanged(message.IsActive));
            _refreshDeviceListToken = Messenger.Subscribe<RefreshDeviceListMessage>(message => refreshDeviceList());

            // Changes to the configured devices and to the scanned products both go to the same
            // handler, because either can change reachability and status.
            DeviceInfoCoreService.DeviceInfos.CollectionChanged += deviceInfosCollectionChanged;

            _bleProductManager.BleProductListChanged += deviceInfosCollectionChanged;
        }

        private void removeObservers()
        {
            Messenger.Unsubscribe<DeleteDeviceInfoMessage>(_deleteDeviceToken);
            Messenger.Unsubscribe<AppModeChangedMessage>(_appModeChangedToken);
            Messenger.Unsubscribe<DeleteModeChangedMessage>(_deleteModeChangedToken);
            Messenger.Unsubscribe<RefreshDeviceListMessage>(_refreshDeviceListToken);

            DeviceInfoCoreService.DeviceInfos.CollectionChanged -= deviceInfosCollectionChanged;

            _bleProductManager.BleProductListChanged -= deviceInfosCollectionChanged;
        }

        /// <summary>
        /// The handler takes the plain object and EventArgs signature so that it can be attached to
        /// both the collection event and the product list event.
        /// </summary>
        private void deviceInfosCollectionChanged(object sender, System.EventArgs e)
        {
            refreshDeviceList();
        }

        private async Task deleteDevice(DeleteDeviceInfoMessage message)
        {
            // The delete view model is constructed directly and prepared with the device GUID from
            // the message, then shown inside the blur overlay.
            var viewModel = new DeleteDeviceViewModel();
            viewModel.Prepare(message.DeviceGUID);

            await NavigationService.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), viewModel);
        }
    }
}
