/*
 * Lets the user type a device code by hand and continues the connection flow with it on
 * Connect2ViewModel.
 */
using System;
using System.Threading.Tasks;
using Home.Core.Services;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Setup
{
    public class ConnectFallbackViewModel : BaseViewModel
    {
        private string _deviceCode = null;
        public ConnectFallbackViewModel()
        {
            ConnectToDeviceCommand = new MvxAsyncCommand(connectToCurDevice);
        }
        public string DeviceCode
        {
            get => _deviceCode;
            set => SetProperty(ref _deviceCode, value);
        }
        public IMvxAsyncCommand ConnectToDeviceCommand { get; private set; }
        async private Task connectToCurDevice()
        {
            // Outside demo mode a null or empty code shows a warning dialog and stops; in demo
            // mode an empty code is passed on unchanged.
            if (!AppStateCoreService.AppState.IsDemoModeActive && string.IsNullOrEmpty(_deviceCode))
            {
                await DialogService.ShowMessage(Loca["_key_missing_input"].Value, Loca["_key_device_code_empty"].Value, Loca["_key_button_ok"].Value);
                return;
            }

            // The three -1 arguments are passed as they stand, with only the typed code filled in.
            Connect2ViewModel.Param param = new Connect2ViewModel.Param(-1, -1, -1, DeviceCode);
            await NavigationService.Navigate(typeof(Connect2ViewModel), param);
        }
    }
}
