/*
 * Overlay asking the user to enable Bluetooth. Its close command only publishes a dismiss message
 * carrying this view model for whoever shows the overlay.
 */
using Helper.Models.Localisation;
using Home.Core.Models;
using Home.Core.Utils;
using MvvmCross.Core.ViewModels;
using NativeServices.Abstractions.Services;

namespace Home.Core.ViewModels.Error
{
    public class EnableBTViewModel : BaseViewModel
    {
        public IMvxCommand CloseOverlayCommand { get; private set; }

        public EnableBTViewModel()
        {
            CloseOverlayCommand = new MvxCommand(closeOverlay);
        }

        private void closeOverlay()
        {
            Messenger.Publish(new DismissOverlayMessage(this));
        }
    }
}
