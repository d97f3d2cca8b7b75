/*
 * Shows information about the connected device by exposing its info and data points, and opens
 * screens to change its name or colour.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Home.Core.Models;
using Home.Core.Models.DataPoints;
using Home.Core.ViewModels;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Home.Core.ViewModels
{
	public class InformationViewModel : BaseConnectedViewModel
	{
		#region init

		public InformationViewModel()
		{
			ChangeNameAndPasswordCommand = new MvxAsyncCommand(changeNameAndPassword);
			ChangeColorCommand = new MvxAsyncCommand(changeColor);
			CloseCommand = new MvxAsyncCommand(close);
		}


		#endregion


		#region properties

		public ConfiguredDeviceInfo DeviceInfo
		{
			// Both properties return null while no device is connected, so bindings must handle
			// null.
			get { return CurrentConnectedDevice?.DeviceInfo; }
		}

		public DeviceDataPoints DataPoints
		{
			get { return CurrentConnectedDevice?.DataPoints; }
		}

		#endregion


		#region commands

		public IMvxAsyncCommand ChangeNameAndPasswordCommand { get; private set; }

		private async Task changeNameAndPassword()
		{
			// No parameters are passed; the opened screen reads the device through its own
			// CurrentConnectedDevice.
			await NavigationService.Navigate<ChangeDeviceNameViewModel>();
		}

		public IMvxAsyncCommand ChangeColorCommand { get; private set; }

		private async Task changeColor()
		{
			await NavigationService.Navigate<ChangeDeviceColorViewModel>();
		}

		public IMvxAsyncCommand CloseCommand { get; private set; }

		private async Task close()
		{
			await NavigationService.Close(this);
		}

		#endregion
	}
}
