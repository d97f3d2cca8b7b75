/*
 * Final filter exchange step. Dismissing resets the device's filter usage, if a device is present,
 * and then closes the overlay.
 */
using Home.Core.Models;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Filter
{
	public class GamFilterExchange5ViewModel : BaseConnectedViewModel
	{
		public GamFilterExchange5ViewModel() : base()
		{
			DismissOverlayCommand = new MvxCommand(DismissOverlay);
		}

		protected override bool IsPopover => true;

		public IMvxCommand DismissOverlayCommand { get; }

		private void DismissOverlay()
		{
            CurrentConnectedDevice?.DataPoints?.ResetFilterUsage();


			// Published even when no device is connected, so the overlay closes without a reset.
			Messenger.Publish(new DismissOverlayMessage(this));

		}
	}
}
