/*
 * Acts as the second popover step of the filter exchange, mirroring the first: LoadNextScreen
 * pushes GamFilterExchange3ViewModel through the navigation service and nothing else happens here.
 */
using System.Threading.Tasks;
using Home.Core.Services;
using ComLib;
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;

namespace Home.Core.ViewModels.Gam.Filter
{
    public class GamFilterExchange2ViewModel : BaseConnectedViewModel
    {
        public GamFilterExchange2ViewModel()
        {
            LoadNextScreen = new MvxAsyncCommand(loadNextScreen);
        }

        protected override bool IsPopover => true;

        public IMvxAsyncCommand LoadNextScreen { get; }
        async private Task loadNextScreen()
        {
            await NavigationService.Navigate<GamFilterExchange3ViewModel>();
        }
    }
}
