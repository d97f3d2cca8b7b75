/*
 * A setup step that stores the device info given to Prepare and forwards it to the naming step
 * when ShowNameProductViewCommand runs.
 */
using System.Threading.Tasks;
using Home.Core.Models;
using Home.Core.ViewModels.DeviceSetup;

using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Setup
{
    public class ClosePlateViewModel : BaseViewModel<ConfiguredDeviceInfo>
    {
		private ConfiguredDeviceInfo _param;
		public override void Prepare(ConfiguredDeviceInfo parameter)
		{
			_param = parameter;
		}

        public ClosePlateViewModel()
        {
            ShowNameProductViewCommand = new MvxAsyncCommand(showNameProductView);
        }

        public IMvxAsyncCommand ShowNameProductViewCommand { get; private set; }
        private async Task showNameProductView()
        {
            // Passes along whatever Prepare received, so the naming screen gets the same
            // ConfiguredDeviceInfo instance.
            await NavigationService.Navigate(typeof(NameProductViewModel), _param);
        }
    }
}
