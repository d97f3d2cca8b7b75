/*
 * Step four of the filter exchange popovers. Its command navigates on to the final step, five.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Filter
{
	public class GamFilterExchange4ViewModel : BaseConnectedViewModel
	{
		public GamFilterExchange4ViewModel() : base()
		{
			LoadNextScreen = new MvxAsyncCommand(loadNextScreen);
		}

		protected override bool IsPopover => true;

		public IMvxAsyncCommand LoadNextScreen { get; }

		private async Task loadNextScreen()
		{
			await NavigationService.Navigate<GamFilterExchange5ViewModel>();
		}
	}
}
