/*
 * Runs a timed BLE scan, then closes itself and opens one of three screens. It opens the result
 * list when at least one device group was found, a no-device screen when none was, and an
 * enable-Bluetooth screen when Bluetooth is off. While scanning, it raises ScanProgress in fixed
 * steps so a view can show progress. Each follow-up navigation is skipped when _wasCanceled is
 * set.
 */
using System;
using System.Threading.Tasks;
using Talralor.BleLibrary;
using ComLib;
using Home.Core.Models;
using Home.Core.Services;
using Home.Core.Services.Interfaces;
using Home.Core.Utils;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels
{
    public class DeviceScanViewModel : BaseViewModel
    {
		// 2 * 350
        public const int SCAN_MILLIS = 700;
		private const int REFRESH_PROGRESS_MILLIS = 300;

	    private IBleProductManager _bleProductManager;
	    private IDeviceInfoCoreService _deviceInfoService;

	    /// <summary>
	    /// Builds an instance with both dependencies resolved from the MvvmCross IoC container.
	    /// </summary>
	    public static DeviceScanViewModel Create()
		{
			return new DeviceScanViewModel(MvvmCross.Platform.Mvx.Resolve<IBleProductManager>(), MvvmCross.Platform.Mvx.Resolve<IDeviceInfoCoreService>());
		}

	    public DeviceScanViewModel(IBleProductManager bleProductManager, IDeviceInfoCoreService devInfoService)
        {
		    _bleProductManager = bleProductManager;
		    _deviceInfoService = devInfoService;

			ScanForDevicesCommand = new MvxAsyncCommand<int>(scanForDevices);		
		}
		public IMvxAsyncCommand <int> ScanForDevicesCommand;

        private float _scanProgress;

        async Task scanForDevices(int scanTimeMillis)
        {
            if (_bleProductManager.IsBluetoothEnabled)
			{
				// start BLE scan...
				_bleProductManager.Clear();
				_bleProductManager.StartScan();

				// show scan progress
				int refreshes = scanTimeMillis / REFRESH_PROGRESS_MILLIS;
				float refreshProgress = (float) 1 / refreshes;
				// The loop runs refreshes + 1 times. For 700 ms that means three 300 ms waits, 900
				// ms in total, and ScanProgress ends 1.5 above its starting value.
				for (int i = 0; i <= refreshes; i++)
				{
					await Task.Delay(REFRESH_PROGRESS_MILLIS);
					ScanProgress += refreshProgress;
				}

				// stop BLE scan
				_bleProductManager.StopScan();

                // Group devices by DeviceSeries
                int groupCount = DeviceGroupHelper.GroupDevices(_bleProductManager, _deviceInfoService, AppState.IsDemoModeActive).Count;
                bool productsFound = groupCount > 0;

                if (productsFound)
                {
                    // show list of found products
                    await showDeviceScanList();
                }
                else
                {
                    // no device found
                    await showNoDeviceFound();
                }

			}
			else
			{
				// no bluetooth adapter active
				await showEnableBluetooth();
			}
		}

		public float ScanProgress
		{
			get { return _scanProgress; }
			set { this.SetProperty(ref _scanProgress, value); }
		}

		/// <summary>
		/// Scan done, show list of found products.
		/// </summary>
		async Task showDeviceScanList()
		{
		    if (!_wasCanceled)
		    {
                // The scan screen is closed before the next screen opens.
                await NavigationService.Close(this);
                await NavigationService.Navigate<DeviceScanListViewModel>();
			}
		}
        
        /// <summary>
		/// Enable Bluetooth
		/// </summary>
	    async Task showEnableBluetooth()
	    {
		    if (!_wasCanceled)
		    {
                await NavigationService.Close(this);
                await NavigationService.Navigate<Error.EnableBTViewModel>();
			}
	    }

	    /// <summary>
	    /// Scan done, show that no device was found.
	    /// </summary>
		async Task showNoDeviceFound()
	    {
		    if (!_wasCanceled)
		    {
                await NavigationService.Close(this);
                await NavigationService.Navigate<Error.DeviceNotFoundViewModel>();
			}
	    }
	}
}
