/*
 * Drives the dashboard for a connected unit: it shows the firmware version text, reports whether a
 * firmware update exists, and lists error notifications built from the device's data points. The
 * constructor wires the commands, builds the notification list, and then subscribes to data point
 * changes and to the device's error notifications. Each error notification calls
 * FillNotificationErrors, which rebuilds the whole list. Teardown runs through closeOverlay or
 * ViewDestroy, and the isClosing flag stops the two from both unsubscribing. The navigation
 * commands check IsConnected first; when the unit is not connected they run
 * CheckConnectionOrMessageUser on the main thread instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ComLib;
using ComLib.DataPoint;
using Helper.Extensions;
using Helper.Models.Localisation;
using Home.Core.Models;
using Home.Core.Models.DataPoints;
using Home.Core.Services.Interfaces;
using Home.Core.ViewModels.DeviceSetup;
using Home.Core.ViewModels.FirmwareUpdate;
using Home.Core.ViewModels.Gam.Fan;
using Home.Core.ViewModels.Gam.Filter;
using Home.Core.ViewModels.Gam.Light;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using static Home.Core.Services.WeltaviaDeviceCoreService;


namespace Home.Core.ViewModels.Gam
{
    /// <summary>
    /// Dashboard for a connected unit. Error notifications are subscribed in the constructor and
    /// released through CloseOverlayCommand or when the view is destroyed.
    /// </summary>
    public class DashboardViewModel : BaseConnectedViewModel
    {
        private IFirmwareUpdateService _firmwareUpdateService;

        /// <summary>
        /// closeOverlay sets this flag before the view is closed, so a ViewDestroy raised by that
        /// close skips unsubscribing, and a repeated close command does nothing.
        /// </summary>
        bool isClosing = false;


        public DashboardViewModel(IFirmwareUpdateService firmwareUpdateService)
		{
			_firmwareUpdateService = firmwareUpdateService;

            CloseOverlayCommand = new MvxAsyncCommand(closeOverlay);
            ShowFilterScreenCommand = new MvxAsyncCommand(showFilterScreen);
            ShowUpdateScreenCommand = new MvxAsyncCommand(showUpdateScreen);
            ShowInfoScreenCommand = new MvxAsyncCommand(showInfoScreen);
            ShowFanScreenCommand = new MvxAsyncCommand(showFanScreen);
            ShowLightScreenCommand = new MvxAsyncCommand(showLightScreen);

            // The list is built before subscribing, so current errors show at once. Both calls go
            // through DataPoints, so with no connected device the list stays empty and nothing is
            // subscribed.
            FillNotificationErrors();
            EnableNotifications();
		}

		protected override bool ShouldShowDisconnectMessage => true;

        protected override int DisconnectMessageDelay => 300;
		
		public override void ViewAppearing()
		{
			base.ViewAppearing();

			// The firmware properties are computed on every get and never cached, so raising them
			// here makes bindings read the values again whenever the view reappears.
			RaisePropertyChanged(() => FirmwareVersionString);
			RaisePropertyChanged(() => IsFWUpdateAvailable);
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// Only a finishing view unsubscribes, and only when closeOverlay has not already done
			// so. A non-finishing destroy keeps the subscriptions alive.
			if (viewFinishing && !isClosing)
			{
				DisableNotifications();
			}

			base.ViewDestroy(viewFinishing);
		}
        
		public System.Collections.Generic.IList<ComLib.IDataPointDefinition> DeviceDataPointDefinitionList
		{
			get => CurrentConnectedDevice?.BleProduct?.DataPointDefinitionList;
		}

		public ConfiguredDeviceInfo DeviceInfo
		{
			get => CurrentConnectedDevice?.DeviceInfo;
		}

		public DeviceDataPoints DataPoints
		{
			get => CurrentConnectedDevice?.DataPoints;
		}

		public IMvxAsyncCommand CloseOverlayCommand { get; private set; }
		/// <summary>
		/// Steps run in this order: close the view, then unsubscribe, then disconnect the device.
		/// The flag turns double taps into no-ops.
		/// </summary>
		private async Task closeOverlay()
		{
			if (!isClosing)
			{
				isClosing = true;

			    await NavigationService.Close(this);

                DisableNotifications();

			    await WeltaviaDeviceCoreService.Disconnect();

			}
		}
		

		public IMvxAsyncCommand ShowFilterScreenCommand { get; private set; }
		private async Task showFilterScreen()
		{
			if (IsConnected)
			{
				await NavigationService.Navigate<FilterStatusViewModel>();
	        }
	        else
	        {
	            InvokeOnMainThread(CheckConnectionOrMessageUser);
	        }
        }

        public IMvxAsyncCommand ShowUpdateScreenCommand { get; private set; }
		private async Task showUpdateScreen()
		{
			await NavigationService.Navigate<UpdateFirmwareViewModel>();
		}

        public IMvxAsyncCommand ShowInfoScreenCommand { get; private set; }
		private async Task showInfoScreen()
		{
			if (IsConnected)
			{
				CheckConnectionOrMessageUser();
				await NavigationService.Navigate<InformationViewModel>();
	        }
	        else
	        {
	            InvokeOnMainThread(CheckConnectionOrMessageUser);
	        }
        }

        public IMvxAsyncCommand ShowFanScreenCommand { get; private set; }
		private async Task showFanScreen()
		{
			if (IsConnected)
			{
				FanViewModel fanViewModel = new FanViewModel();

				// The fan view model is passed as the navigation parameter of a
				// BlurOverlayViewModel, not navigated to directly; the light command does the
				// same.
				await NavigationService.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), fanViewModel);
	        }
	        else
	        {
	            InvokeOnMainThread(CheckConnectionOrMessageUser);
	        }
        }
        
        public IMvxAsyncCommand ShowLightScreenCommand { get; private set; }
		private async Task showLightScreen()
		{
            if (IsConnected)
            {
                LightViewModel lightViewModel = new LightViewModel();

                await NavigationService.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), lightViewModel);
            }
            else
            {
                InvokeOnMainThread(CheckConnectionOrMessageUser);
            }
        }

        public bool IsGAMVariantManual => WeltaviaDeviceCoreService.ConnectedDeviceVariant == WeltaviaDeviceVariant.Manual;

		/// <summary>
		/// Falls back to "--.--" when disconnected or when the short version string is null, giving
		/// the localised firmware label followed by "v--.--".
		/// </summary>
		public string FirmwareVersionString => IsConnected ? $"" + $"{Loca["_key_firmware"].Value} v{DataPoints.FirmwareVersionShortString ?? "--.--"}" : $"" + $"{Loca["_key_firmware"].Value} v" + "--.--";
		
        public bool IsFWUpdateAvailable
        {
            get
            {
                // Both numbers start at 0 and keep whatever was parsed before a failure. For
                // example, "3.12" gives RS 3 and TS 12; "3" parses RS 3, then throws on rsAndTs[1]
                // and is caught, leaving TS 0; a null string is caught with both at 0.
                uint rsNumber = 0;
                uint tsNumber = 0;

                try
                {
                    string[] rsAndTs = CurrentConnectedDevice.DataPoints.FirmwareVersionShortString.Split(new char[] { '.' });
                    rsNumber = Convert.ToUInt32(rsAndTs[0].Trim());
                    tsNumber = Convert.ToUInt32(rsAndTs[1].Trim());
                }
                catch
                {
                    this.Log("Failed to parse device rs and ts");
                }


                this.Log($"--- IsFWUpdateAvailable: [RS.{rsNumber} TS.{tsNumber}]");
                // The service decides availability from the device series and the two parsed
                // numbers, including the zero defaults.
                return _firmwareUpdateService.IsUpdateAvailableForDevice(CurrentConnectedDevice.DeviceInfo.DeviceSeries, rsNumber, tsNumber);
			}
		}

        /// <summary>
        /// Builds a new list on every call and assigns it through the setter, so
        /// NotificationsAvailable and NotificationCount are raised too. It also runs as the
        /// callback for both error status data points.
        /// </summary>
        private void FillNotificationErrors()
        {
            List<DashboardNotificationItem> notificationItems = new List<DashboardNotificationItem>();

            checkOverCurrent(notificationItems);
            checkUnderCurrent(notificationItems);
            checkUnderVoltage(notificationItems);

            NotificationItems = notificationItems;

            DataPoints?.RaisePropertyChanged(() => DataPoints.IsFanOn);
        }

        private void checkOverCurrent(List<DashboardNotificationItem> errorNotifications)
        {
            if (DataPoints != null)
            {
                // In demo mode every check adds its entry whatever the device reports, so all
                // three notifications appear. Each check adds at most one item, so the list holds
                // zero to three items.
                if (DataPoints.GetIsFanOverCurrentError() || AppState.IsDemoModeActive)
                {
                    errorNotifications.Add(new DashboardNotificationItem("res:warning_03", Colors.Red, Loca["_key_error_fan_over_current"]));
                }
            }
        }

        private void checkUnderCurrent(List<DashboardNotificationItem> errorNotifications)
        {
            if (DataPoints != null)
            {
                if (DataPoints.GetIsFanUnderCurrentError() || AppState.IsDemoModeActive)
                {
                    errorNotifications.Add(new DashboardNotificationItem("res:warning_03", Colors.Red, Loca["_key_error_fan_under_current"]));
                }
            }
        }

        private void checkUnderVoltage(List<DashboardNotificationItem> errorNotifications)
        {
            if (DataPoints != null)
            {
                if (DataPoints.GetIs12VUnderVoltage() || AppState.IsDemoModeActive)
                {
                    errorNotifications.Add(new DashboardNotificationItem("res:warning_03", Colors.Red, Loca["_key_error_power_supply"]));
                }
            }
        }


        private List<DashboardNotificationItem> _notificationItems = new List<DashboardNotificationItem>();
        public List<DashboardNotificationItem> NotificationItems
        {
            get => _notificationItems;
            set
            {
                // The two derived properties depend only on the list's count, so they are raised
                // explicitly after each assignment.
                SetProperty(ref _notificationItems, value);
                RaisePropertyChanged(() => NotificationsAvailable);
                RaisePropertyChanged(() => NotificationCount);
            }
        }
        public bool NotificationsAvailable => NotificationItems.Count > 0;
        public int NotificationCount => NotificationItems.Count;

        private void EnableNotifications()
        {
            var cBleProduct = CurrentConnectedDevice?.BleProduct;
            // This local shadows the base IsConnected. Subscriptions are made only when the BLE
            // product's connection state is Ready.
            bool IsConnected = cBleProduct?.ConnectionState == ConnectionState.Ready;

            if (IsConnected && DataPoints != null)
            {
                DataPoints.PropertyChanged += dataPointPropertyChanged;
                Log.Debug("Enable Notifications for fan and orientation Light");
                this.DataPoints.ToggleFanSpeedPercentNotification(true);
                this.DataPoints.ToggleOrientationLightIntensityNotification(true);
                // Registers FillNotificationErrors for each error status data point, so a change
                // in either one rebuilds the full list, not just its own entry.
                this.DataPoints.EnableErrorNotifications(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS, FillNotificationErrors);
                this.DataPoints.EnableErrorNotifications(DpId.DP_POWER_SUPPLY_ERROR_STATUS, FillNotificationErrors);
            }
        }

        private void DisableNotifications()
        {
            Log.Debug("Disable Notifications for fan and orientation Light");

            // Unlike EnableNotifications, this does not check the connection state; a non-null
            // DataPoints is enough to unsubscribe.
            if (DataPoints != null)
            {
                DataPoints.PropertyChanged -= dataPointPropertyChanged;
                this.DataPoints.ToggleFanSpeedPercentNotification(false);
                this.DataPoints.ToggleOrientationLightIntensityNotification(false);
                this.DataPoints.DisableErrorNotification(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS);
                this.DataPoints.DisableErrorNotification(DpId.DP_POWER_SUPPLY_ERROR_STATUS);
            }
        }

        private void dataPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both conditions test the firmware version name, so one version change refreshes both
            // update availability and the version text.
            if (e.PropertyName.Equals(nameof(this.DataPoints.FirmwareVersionShortString)))
            {
                RaisePropertyChanged(() => IsFWUpdateAvailable);
            }
            
            if (e.PropertyName.Equals(nameof(this.DataPoints.FirmwareVersionShortString)))
            {
                RaisePropertyChanged(() => FirmwareVersionString);
            }
        }
    }
}
