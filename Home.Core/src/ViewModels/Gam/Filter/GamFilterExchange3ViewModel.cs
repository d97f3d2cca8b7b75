/*
 * One step of the filter exchange popover sequence. Its only command navigates forward to step
 * four.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Filter
{
	public class GamFilterExchange3ViewModel : BaseConnectedViewModel
	{
		public GamFilterExchange3ViewModel() : base()
		{
			LoadNextScreen = new MvxAsyncCommand(loadNextScreen);
		}

		protected override bool IsPopover => true;

		public IMvxAsyncCommand LoadNextScreen { get; }

		private async Task loadNextScreen()
		{
			await NavigationService.Navigate<GamFilterExchange4ViewModel>();
		}
	}
}
