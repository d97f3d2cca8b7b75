/*
 * Acts as the first popover step of the filter exchange; its only behaviour is LoadNextScreen,
 * which pushes the second step, GamFilterExchange2ViewModel, through the navigation service.
 */
using System.Threading.Tasks;
using Home.Core.Services;
using ComLib;
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;

namespace Home.Core.ViewModels.Gam.Filter
{
    public class GamFilterExchange1ViewModel : BaseConnectedViewModel
    {
        public GamFilterExchange1ViewModel()
        {
            LoadNextScreen = new MvxAsyncCommand(loadNextScreen);
        }

        protected override bool IsPopover => true;

        public IMvxAsyncCommand LoadNextScreen { get; }
        async private Task loadNextScreen()
        {
            await NavigationService.Navigate<GamFilterExchange2ViewModel>();
        }
    }
}
