/*
 * Error screen whose retry closes itself and then opens the screen type given in Param. The stored
 * parameter object is passed along only when it is not null. Prepare must have supplied a Param
 * before retry runs.
 */
using System;
using System.Threading.Tasks;
using ComLib;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Error
{
    public class ConnectionFailedViewModel : BaseViewModel<ConnectionFailedViewModel.Param>
    {
        public class Param
        {
            public Type nextScreenType;
            public Object nextScreenParam;
        }

        private ConnectionFailedViewModel.Param param;

        public IMvxAsyncCommand RetryCommand { get; private set; }

        public ConnectionFailedViewModel()
        {
            RetryCommand = new MvxAsyncCommand(() => rescan());
        }

        public override void Prepare(ConnectionFailedViewModel.Param parameter)
        {
            this.param = parameter;
        }

        private async Task rescan()
        {
            // Closing first means this error screen is not left behind the screen it opens.
            await NavigationService.Close(this);
            
            if (param.nextScreenParam != null)
            {
               await NavigationService.Navigate(this.param.nextScreenType, this.param.nextScreenParam);
            }
            else
            {
                 await NavigationService.Navigate(this.param.nextScreenType);
            }
        }
    }
}
