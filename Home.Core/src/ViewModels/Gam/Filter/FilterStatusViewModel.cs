/*
 * Shows the filter status of the connected device, switching filter usage notifications on when
 * the screen is built and off again when CloseCommand closes it. ChangeFilterCommand starts the
 * filter exchange inside a blur overlay, or just closes the screen when the device is no longer
 * connected.
 */
using System.Threading.Tasks;
using Home.Core.Models.DataPoints;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Filter
{
    public class FilterStatusViewModel :BaseConnectedViewModel
    {
        public FilterStatusViewModel()
        {
            ChangeFilterCommand = new MvxAsyncCommand(changeFilter);
            CloseCommand = new MvxAsyncCommand(close);
            // Without a connected device DeviceDataPoints is null and no notification is
            // requested.
            DeviceDataPoints?.ToggleFilterUsageNotification(true);
        }

        public DeviceDataPoints DeviceDataPoints => CurrentConnectedDevice?.DataPoints;

        public IMvxAsyncCommand CloseCommand { get; private set; }
        async private Task close()
        {
            DeviceDataPoints?.ToggleFilterUsageNotification(false);
            await NavigationService.Close(this);
        }

        public IMvxAsyncCommand ChangeFilterCommand { get; private set; }
        async private Task changeFilter()
        {
            if (IsConnected)
            {
                StartFilterExchangeViewModel startFilterExchangeViewModel = new StartFilterExchangeViewModel();
                await NavigationService.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), startFilterExchangeViewModel);
            }
            else
            {
                await NavigationService.Close(this);
            }
        }
    }
}
