/*
 * Screen shown when no device was found; rescanning closes it and then opens the device scan
 * screen, in that order, so it does not stay behind.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Error
{
    public class DeviceNotFoundViewModel : BaseViewModel
    {
        public IMvxAsyncCommand RescanCommand { get; private set; }

        public DeviceNotFoundViewModel()
        {
            RescanCommand = new MvxAsyncCommand(() => rescan());
        }

        private async Task rescan()
        {
            await NavigationService.Close(this);
            await NavigationService.Navigate<DeviceScanViewModel>();
        }
    }
}
