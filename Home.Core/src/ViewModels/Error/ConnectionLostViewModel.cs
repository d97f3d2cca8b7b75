/*
 * Overlay shown when a connection is lost. Its close command only publishes a dismiss message
 * carrying this view model, and the overlay's owner is left to remove it.
 */
using Helper.Models.Localisation;
using Home.Core.Models;
using Home.Core.Utils;
using MvvmCross.Core.ViewModels;
using NativeServices.Abstractions.Services;

namespace Home.Core.ViewModels.Error
{
    public class ConnectionLostViewModel : BaseViewModel
    {
        public IMvxCommand CloseOverlayCommand { get; private set; }

        public ConnectionLostViewModel()
        {
            CloseOverlayCommand = new MvxCommand(closeOverlay);
        }

        private void closeOverlay()
        {
            Messenger.Publish(new DismissOverlayMessage(this));
        }
    }
}
