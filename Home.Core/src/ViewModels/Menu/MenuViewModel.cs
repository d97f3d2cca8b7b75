/*
 * Backs a menu overlay whose commands mostly close the overlay first and then navigate, publish a
 * message, or switch demo mode. Switching demo mode replaces the IBleProductManager singleton
 * registered with Mvx with either a mock or a real manager. It then scans briefly and publishes an
 * AppModeChangedMessage carrying the new state. AppState.IsDemoModeActive guards each switch, so
 * activating twice or deactivating twice does nothing.
 */
using ComLib;
using ComLib.Mock;
using Home.Core.Models;
using Home.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using NativeServices.Abstractions.Services;
using System;
using System.Threading.Tasks;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.ViewModels.Menu
{
    public class MenuViewModel : BaseViewModel
    {
		/// <summary>
		/// Milliseconds that refreshAvailableDevices waits between StartScan and StopScan.
		/// </summary>
		private const int SCAN_TIME = 1500;

		private IAppService _appService;

		public MenuViewModel(IAppService appService)
		{
			_appService = appService;
            ToggleDeleteButtonCommand = new MvxAsyncCommand(toggleDeleteButton);
            ActivateDemoModeCommand = new MvxAsyncCommand(ActivateDemoMode);
            DeactivateDemoModeCommand = new MvxAsyncCommand(DeactivateDemoMode);
            ShowGeneralInformationsCommand = new MvxAsyncCommand(showGeneralInformations);
			ChangeLanguageCommand = new MvxAsyncCommand(changeLanguageCommand);
            CloseOverlayCommand = new MvxAsyncCommand(closeOverlay);
		}

		public string AppVersionString => $"{Loca["_key_app_version"].Value} {_appService.AppInfo.Version}";

        public IMvxAsyncCommand ShowGeneralInformationsCommand { get; private set; }
        private async Task showGeneralInformations()
        {
            await closeOverlay();
            await NavigationService.Navigate<GeneralInformationsViewModel>();
        }

        public IMvxAsyncCommand ChangeLanguageCommand { get; private set; }
		private async Task changeLanguageCommand()
		{
			await closeOverlay();
			await NavigationService.Navigate<SelectLanguageViewModel>();
		}

        public IMvxAsyncCommand CloseOverlayCommand { get; private set; }
        /// <summary>
        /// The other commands await this before acting, so the overlay is closed before navigation
        /// or messaging.
        /// </summary>
        private async Task closeOverlay()
        {
            await NavigationService.Close(this);
        }

        public IMvxAsyncCommand ToggleDeleteButtonCommand { get; private set; }
        private async Task toggleDeleteButton()
        {
            await closeOverlay();
            // The overlay closes either way, but the toggle message goes out only when configured
            // devices exist for the current app mode.
            if (DeviceInfoCoreService.ConfiguredDevicesForCurrentAppModeAvailable)
            {
                Messenger.Publish(new ToggleDeleteButtonMessage(this));
            }
        }

        public IMvxAsyncCommand ActivateDemoModeCommand { get; private set; }

        private async Task ActivateDemoMode()
        {
            if (!AppState.IsDemoModeActive)
            {
                // Waits for the user to dismiss the explanation dialog before closing the overlay
                // and switching modes.
                await DialogService.ShowMessage(Loca["_key_demo_mode"].Value, Loca["_key_demo_mode_description"].Value, Loca["_key_button_ok"].Value);
                await closeOverlay();
                // Set before the refresh so the published message reports true.
                AppState.IsDemoModeActive = true;
                // Code that resolves IBleProductManager after this line receives the mock
                // instance.
                Mvx.RegisterSingleton<IBleProductManager>(new MockBleProductManager(3));
                await refreshAvailableDevices();
            }
        }

        public IMvxAsyncCommand DeactivateDemoModeCommand { get; private set; }

        private async Task DeactivateDemoMode()
        {
            if (AppState.IsDemoModeActive)
            {
                AppState.IsDemoModeActive = false;
                // Restores a real manager built on the currently registered ICentral.
                Mvx.RegisterSingleton<IBleProductManager>(new BleProductManager(Mvx.Resolve<Talralor.BleLibrary.Local.ICentral>()));
                await refreshAvailableDevices();
            }
        } 

        private async Task refreshAvailableDevices()
        {            
            // Resolved here, after the new registration, so the scan runs on the manager just
            // installed.
            IBleProductManager bpm = Mvx.Resolve<IBleProductManager>();
            bpm.StartScan();
            await Task.Delay(SCAN_TIME);
            bpm.StopScan();
            Messenger.Publish(new AppModeChangedMessage(this, AppState.IsDemoModeActive));
        }
    }
}
