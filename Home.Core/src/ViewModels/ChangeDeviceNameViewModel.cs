/*
 * Edits the user-set name of the connected device. Initialize copies the current name into
 * TmpName, bindings edit TmpName, and SaveCommand writes it back to the device info; CloseCommand
 * only closes the screen.
 */
using System.Threading.Tasks;
using Home.Core.Models;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels
{
	public class ChangeDeviceNameViewModel : BaseConnectedViewModel
	{
		#region init

		public ChangeDeviceNameViewModel()
		{
			SaveCommand = new MvxCommand(save);
			CloseCommand = new MvxAsyncCommand(close);
		}

		#endregion


		#region fields

		private string tmpName = string.Empty;

		#endregion


		#region overrides

		public override Task Initialize()
		{
			// The name is copied before base initialization runs.
			TmpName = DeviceInfo.UserSetName;
			return base.Initialize();
		}

		#endregion


		#region properties


		public string TmpName
		{
			get { return tmpName; }
			set
			{
				tmpName = value;
				// The change is raised on every set, even when the value is the same.
				RaisePropertyChanged(() => TmpName);
			}
		}

		public ConfiguredDeviceInfo DeviceInfo
		{
			get { return CurrentConnectedDevice?.DeviceInfo; }
		}

		#endregion

		#region commands

		public IMvxCommand SaveCommand { get; private set; }

		private void save()
		{
			// With no device or no device info, save does nothing and the edited name is dropped.
			if (   (CurrentConnectedDevice != null)
				&& (CurrentConnectedDevice.DeviceInfo != null))
			{
				CurrentConnectedDevice.DeviceInfo.UserSetName = TmpName;
			}
		}

		public IMvxAsyncCommand CloseCommand { get; private set; }

		private async Task close()
		{
			await NavigationService.Close(this);
		}

		#endregion
	}
}
