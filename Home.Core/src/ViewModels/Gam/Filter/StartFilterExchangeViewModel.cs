/*
 * Entry popover of the filter exchange. Continuing closes this popover and opens step one. Closing
 * publishes DismissOverlayMessage and leaves filter usage untouched.
 */
using System;
using System.Threading.Tasks;
using Home.Core.Models;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Filter
{
    public class StartFilterExchangeViewModel : BaseConnectedViewModel
    {
        public StartFilterExchangeViewModel() : base()
        {
            LoadNextScreenCommand = new MvxAsyncCommand(loadNextScreen);
            CloseOverlayCommand = new MvxCommand(closeOverlay);
        }

        protected override bool IsPopover => true;

        public IMvxAsyncCommand LoadNextScreenCommand { get; private set; }

        private async Task loadNextScreen()
        {
            // Closing is awaited before step one opens, so this popover is gone before the next
            // one appears.
            await NavigationService.Close(this);
            await NavigationService.Navigate<GamFilterExchange1ViewModel>();
        }


        public IMvxCommand CloseOverlayCommand { get; private set; }

        private void closeOverlay()
        {
            // Ends the flow here without running any exchange step.
            Messenger.Publish(new DismissOverlayMessage(this));
        }
    }
}
