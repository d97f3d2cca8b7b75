/*
 * Runs the app's splash screen: the constructor counts the app start, and the async command
 * unpacks bundled fallback data, loads the saved language's translations and asks for storage
 * permission. With permission it syncs the app's data and then each configured device's data with
 * the server, stepping Progress as it goes, and finally closes itself and opens the next screen.
 * Without permission it closes itself without syncing or navigating.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Helper.Extensions;
using Home.Core.Utils;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using NativeServices.Abstractions.Services;
using Home.Core.Services.Interfaces;
using Home.Core.Models;

namespace Home.Core.ViewModels
{
    public class SplashViewModel : BaseViewModel
    {
        private const int PERMISSION_RETRY_COUNT = 2;

        private IAppDataSyncCoreService _appDataSyncService;
        private IAppDataCoreService _appDataService;
        private IDeviceService _deviceService;
        private IPermissionService _permissionService;
        private IAppLanguageCoreService _appLanguageCoreService;

        /// <summary>
        /// One token source is created per view model and passed to every sync call, so cancelling
        /// it would stop the app sync and all device syncs alike.
        /// </summary>
        private CancellationTokenSource _syncCancelTokenSource;

        public SplashViewModel(IAppDataSyncCoreService appDataSyncService, IAppDataCoreService appDataCoreService, IDeviceService deviceService, IPermissionService permissionService, IAppLanguageCoreService appLanguageCoreService)
        {
            _syncCancelTokenSource = new CancellationTokenSource();

            _appDataSyncService = appDataSyncService;
            _appDataService = appDataCoreService;
            _deviceService = deviceService;
            _permissionService = permissionService;
            _appLanguageCoreService = appLanguageCoreService;

            SyncAndLoadNextScreenCommand = new MvxAsyncCommand(syncAndLoadNextScreenCommand);

            // The count is incremented here, before the command runs, so isFirstStart is true only
            // when the count reaches exactly 1; for example, a fresh install goes from 0 to 1.
            _appDataService.AppStartCount++;
        }

        public IMvxAsyncCommand SyncAndLoadNextScreenCommand { get; private set; }

        private async Task syncAndLoadNextScreenCommand()
        {
            // unpack language assets from app bundles if they are not already done
            await _appDataSyncService.UnzipFallbackData(WeltaviaDeviceSeries.App);

            // load the app translations for the saved language
            _appLanguageCoreService.LoadAppTranslations();

            bool storagePermGranted = false;
            // request permissions for file system on first start
            if (isFirstStart)
            {
                // The request is retried only on the first start; on later starts it is asked
                // once.
                storagePermGranted = await this.RequestStoragePermission(_permissionService, DialogService, Loca, retryRequest: true);
            }
            else
            {
                storagePermGranted = await this.RequestStoragePermission(_permissionService, DialogService, Loca, retryRequest: false);
            }

            if (storagePermGranted)
            {
                await startSync();
            }
            else
            {
                // A denied permission ends here, with no sync and no next screen.
                await NavigationService.Close(this);
            }
        }

        private async Task startSync()
        {
            // Progress moves 0.3, then 0.6, then 1.0, and the 500 ms delay keeps the full bar on
            // screen briefly before navigating.
            Progress = 0.3f;
            await SyncAppData();

            Progress = 0.6f;
            await SyncConfiguredDevicesData();

            Progress = 1.0f;
            await Task.Delay(500);

            await LoadNextScreen();
        }

        private async Task SyncAppData()
        {
            bool success = await _appDataSyncService.SyncAppDataWithServer(WeltaviaDeviceSeries.App, _syncCancelTokenSource.Token);
            // A failed sync is only logged, and the splash continues to device sync and
            // navigation.
            if (success == false)
            {
                this.Log("Fatal: Sync and Fallback failed. This should never happen!");
            }
        }

        private async Task SyncConfiguredDevicesData()
        {
            // A null dictionary skips device sync. Devices are synced one after another, and a
            // failure is logged without stopping the rest.
            if (_appDataService.ConfiguredDeviceInfos != null)
            {
                // we have to sync every known device!

                foreach (KeyValuePair<string, ConfiguredDeviceInfo> entry in _appDataService.ConfiguredDeviceInfos)
                {
                    var success = await _appDataSyncService.SyncAppDataWithServer(entry.Value.DeviceSeries, _syncCancelTokenSource.Token);

                    if (success == false)
                    {
                        this.Log($"Sync and Fallback Failed for device {entry.Value.BleDeviceName} ({entry.Value.DeviceSeries})");
                    }
                }
            }
        }

        private async Task LoadNextScreen()
        {
            // The splash is closed before navigating. If IsLanguageSelectedOnFirstStart is false,
            // language selection opens; otherwise the first-start screen opens.
            await NavigationService.Close(this);

            if (!_appDataService.IsLanguageSelectedOnFirstStart)
            {
                await NavigationService.Navigate<Menu.SelectLanguageViewModel>();
            }
            else
            {
                await NavigationService.Navigate<FirstStartViewModel>();
            }
        }

        private float _progress;
        public float Progress
        {
            get => _progress;
            // SetProperty stores the value and raises change notification only when it differs
            // from the current one.
            set => SetProperty(ref _progress, value);
        }

        private bool isFirstStart => _appDataService.AppStartCount == 1;
    }
}
