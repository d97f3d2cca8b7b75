/*
 * Connects to a Bluetooth product and then sends the user to the screen that fits that device. It
 * first looks for the product whose series, variant and number were handed in through Prepare, and
 * otherwise tries products one by one, matching their name data point against the code. Once the
 * link is Ready, the device password and configuration state decide the next screen: the password
 * screen, the close-plate screen, the dashboard, the start screen, or the connection-failed
 * screen. ConnectProgress rises along the way for the UI, and most navigation steps first check
 * _wasCanceled so that a cancelled flow stops quietly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using ComLib;
using ComLib.DataPoint;
using Helper.Models.Localisation;
using Home.Core.ViewModels.DeviceSetup;
using Home.Core.ViewModels.Error;
using Home.Core.Models;

namespace Home.Core.ViewModels.Gam.Setup
{
    public class Connect2ViewModel : BaseConnectedViewModel<Connect2ViewModel.Param>
    {
		/// <summary>
		/// Pause before the close-plate screen is shown.
		/// </summary>
		const int PROGRESS_UPDATE_MILLIS = 500;
		/// <summary>
		/// Passed as the timeout to every Connect call in this class.
		/// </summary>
		const int CONNECTION_TIMEOUT = 5000;
		/// <summary>
		/// Share of the progress bar spread over the code search, so it ends near 0.6 (0.1 start
		/// plus 0.5) before jumping to 0.9.
		/// </summary>
		const float progressSliceForSearch = 0.5f;

		private readonly IBleProductManager _bleProductManager;

		private Param _param;
		CancellationTokenSource cancelationSource;

		public Connect2ViewModel(IBleProductManager bleProductManager)
        {
			_bleProductManager = bleProductManager;
			ConnectAndShowNextScreenCommand = new MvxAsyncCommand(connectAndShowNextScreen);
        }

        public class Param
        {
            public int DeviceSeries { get; private set; }
            public int DeviceVariant { get; private set; }
            public int DeviceNumber { get; private set; }
            public string Code { get; private set; }

            public Param(int deviceSeries, int deviceVariant, int deviceNumber, string code)
            {
                DeviceSeries = deviceSeries;
                DeviceVariant = deviceVariant;
                DeviceNumber = deviceNumber;
                Code = code;
            }
        }
        
        /// <summary>
        /// Must run before the command executes, because connectAndShowNextScreen reads _param at
        /// once; a null _param throws inside the try and ends on the connection-failed screen.
        /// </summary>
        public override void Prepare(Param parameter)
        {
            _param = parameter;
        }

        protected override bool ManagesDisconnects { get { return true; } }
		public IMvxAsyncCommand ConnectAndShowNextScreenCommand { get; private set; }

		private async Task connectAndShowNextScreen()
		{
			try
			{
				// A direct match connects straight away, and a null result falls back to searching
				// by code.
				var specificProduct = findProduct(_param.DeviceSeries, _param.DeviceVariant, _param.DeviceNumber);

				WeltaviaDevice device = null;
				if (specificProduct != null)
				{
					ConnectProgress = 0.1f;
					var connectSpecificTask = WeltaviaDeviceCoreService.Connect(specificProduct, CONNECTION_TIMEOUT);
					device = await connectSpecificTask;
					ConnectProgress = 0.2f;
				}
				else
				{
					ConnectProgress = 0.1f;
					device = await findDeviceByCodeAndConnect(_param.Code, progressSliceForSearch);
				}

				// After a cancel the link that was just opened is dropped and no screen is shown.
				if (_wasCanceled)
				{
					await WeltaviaDeviceCoreService.Disconnect();
					return;
				}

				// A null device or one that is not Ready counts as a failed connection.
				if (device != null && device.BleProduct.ConnectionState==ConnectionState.Ready)
                {
					ConnectProgress = 0.9f;
					string devicePassword = await CurrentConnectedDevice?.DataPoints?.GetDevicePassword();
					ConnectProgress = 1f;

					// With no password, an unconfigured device goes to the close-plate screen and
					// a configured one asks the user whether to load it.
					if (string.IsNullOrEmpty(devicePassword))
					{
						if (!DeviceInfoCoreService.IsDeviceConfigured(device.BleProduct.Uuid))
						{
							await loadClosePlateView(device.DeviceInfo);
						}
						else
						{
							bool userWantsToLoadDevice = await DialogService.ShowMessage(Loca["_key_device_exists_title"].Value, Loca["_key_device_exists_text"].Value, Loca["_key_button_connect_now"].Value, Loca["_key_button_cancel"].Value);
							if (userWantsToLoadDevice)
							{
								await loadDashboardForDevice();
							}
							else
							{
								await WeltaviaDeviceCoreService.Disconnect();
								loadStartScreen();
							}
						}
					}
					else
					{
						await loadProductPasswordView(devicePassword, device.DeviceInfo);
					}
				}
				else
				{
					await Task.Delay(300);
					await showConnectionFailedView();
				}

			}
			catch (Exception e)
			{
				Log.DebugException(e.Message, e);
				await Task.Delay(300);
				await showConnectionFailedView();
			}
        }

		/// <summary>
		/// Handed to the password screen as a callback that runs loadClosePlateView on the thread
		/// pool and returns its task.
		/// </summary>
		private Task loadClosePlateViewTask(ConfiguredDeviceInfo deviceInfo)
		{
			return Task.Run(() => loadClosePlateView(deviceInfo));
		}

		private async Task loadClosePlateView(ConfiguredDeviceInfo deviceInfo)
		{
			// Disconnect comes before the cancel check, so the link is released even when the flow
			// was cancelled.
			await WeltaviaDeviceCoreService.Disconnect();

			if (_wasCanceled)
				return;
				
            await Task.Delay(PROGRESS_UPDATE_MILLIS);

			await showClosePlateView(deviceInfo);
		}

        private async Task loadProductPasswordView(string devicePassword, ConfiguredDeviceInfo configuredDeviceInfo)
        {
            if (_wasCanceled)
                return;

			await WeltaviaDeviceCoreService.Disconnect();

			var param = new ProductPasswordViewModel.Param(devicePassword, loadClosePlateViewTask, configuredDeviceInfo);
			await NavigationService.Navigate<ProductPasswordViewModel.Param>(typeof(ProductPasswordViewModel), param);
        }

        private async Task loadDashboardForDevice()
        {
            if (_wasCanceled)
                return;

			// The overlay is dismissed and given a short pause before the dashboard is opened.
			Messenger.Publish(new DismissOverlayMessage(this));
			await Task.Delay(100);
			await NavigationService.Navigate<DashboardViewModel>();
        }

        private void loadStartScreen()
        {
            if (_wasCanceled)
                return;

            Messenger.Publish(new DismissOverlayMessage(this));
        }

		float _connectProgress;
		public float ConnectProgress
		{
			get { return _connectProgress; }
			set { SetProperty(ref _connectProgress, value); }
		}

		private async Task showClosePlateView(ConfiguredDeviceInfo deviceInfo)
		{
			if (_wasCanceled)
				return;

			await NavigationService.Navigate<ConfiguredDeviceInfo>(typeof(ClosePlateViewModel), deviceInfo);
		}

		private async Task showConnectionFailedView()
		{
			if (_wasCanceled)
				return;

			// This screen is closed before the failure screen opens, and that screen continues to
			// device scanning.
			await NavigationService.Close(this);

			var errorParam = new ConnectionFailedViewModel.Param
			{
				nextScreenType = typeof(DeviceScanViewModel)
			};
			await NavigationService.Navigate<ConnectionFailedViewModel, ConnectionFailedViewModel.Param>(errorParam);
		}

		/// <summary>
		/// Cancels the token source if one exists and starts a disconnect without waiting for it to
		/// finish.
		/// </summary>
		public override void Cancel()
		{
			base.Cancel();
            cancelationSource?.Cancel();
			Task.Run(() => WeltaviaDeviceCoreService.Disconnect());
		}

		/// <summary>
		/// Walks the list in order and returns the first product that qualifies. In demo mode an
		/// unconfigured product also qualifies, so with the list [unconfigured A, exact match B], A
		/// is returned.
		/// </summary>
		private IBleProduct findProduct(int deviceSeries, int deviceVariant, int deviceNumber)
		{
			IBleProduct foundProduct = null;
			foreach (var bleProduct in _bleProductManager.BleProductList)
			{
				if (deviceSeries == bleProduct.DeviceSeries && deviceVariant == bleProduct.DeviceVariant && deviceNumber == bleProduct.DeviceNumber)
				{
					foundProduct = bleProduct;
					break;
				}

				if (AppStateCoreService.AppState.IsDemoModeActive && !DeviceInfoCoreService.IsDeviceConfigured(bleProduct.Uuid))
				{
					foundProduct = bleProduct;
					break;
				}
			}

			return foundProduct;
		}

		private async Task<WeltaviaDevice> findDeviceByCodeAndConnect(string code, float progressSliceForSearch)
		{
			WeltaviaDevice device = null;
			// With four products each step is 0.5 / 4 = 0.125. The step is added for every
			// product, including ones that are not tried. An empty list skips the loop and returns
			// null.
			float progressStep = progressSliceForSearch;
			if (_bleProductManager.BleProductList.ToList().Count > 0)
				progressStep = progressSliceForSearch / _bleProductManager.BleProductList.ToList().Count;

			foreach (var product in _bleProductManager.BleProductList)
			{
				// Only products of this series are connected and checked.
				if (product.DeviceSeries == 252)
				{
					device = await WeltaviaDeviceCoreService.Connect(product, CONNECTION_TIMEOUT);
					if (device != null)
					{
						// The name is read from the device on the thread pool, and then taken from
						// the data point collection.
						var dataPointTask = Task.Run(() => { return device.DataPoints.ReadSingle(DpId.DP_NAME); });
						await dataPointTask;

						DataPointString deviceNameText = device.DataPoints.GetDataPoint<DataPointString>(DpId.DP_NAME);
						// A missing or different name disconnects and moves on to the next
						// product. A match breaks out, skipping the progress step for that
						// product.
						if (deviceNameText == null || !deviceNameText.Value.Equals(code))
						{
							await WeltaviaDeviceCoreService.Disconnect();
						}
						else
						{
							break;
						}
					}
				}

				ConnectProgress += progressStep;
			}

			return device;
		}
    }
}
