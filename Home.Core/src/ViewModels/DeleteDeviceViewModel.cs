/*
 * Removes the stored device entry whose GUID string was passed to Prepare, then dismisses the
 * overlay. When no configured device is left for the current app mode, it also publishes a message
 * that toggles the delete button. Cancel only dismisses the overlay.
 */
using Talralor.BleLibrary;
using ComLib;
using Home.Core.Models;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Home.Core.ViewModels
{
    public class DeleteDeviceViewModel : BaseViewModel<string>
    {
        private string _guidToDelete;

        public DeleteDeviceViewModel()
        {
            DeleteCommand = new MvxCommand(delete);
        }

        public override void Prepare(string parameter)
        {
            _guidToDelete = parameter;
        }

        public IMvxCommand DeleteCommand { get; private set; }

        void delete()
        {
            // If Prepare was never called, the command does nothing, and the overlay is not
            // dismissed either.
            if (_guidToDelete != null)
            {
				DeviceInfoCoreService.RemoveDeviceInfo(_guidToDelete);
                disableDeleteModeIfNecessary();
                Messenger.Publish(new DismissOverlayMessage(this));
            }
        }

        void disableDeleteModeIfNecessary()
        {
            if (!DeviceInfoCoreService.ConfiguredDevicesForCurrentAppModeAvailable)
            {
                Messenger.Publish(new ToggleDeleteButtonMessage(this));
            }
        }

        public override void Cancel()
        {
            Messenger.Publish(new DismissOverlayMessage(this));
			base.Cancel();
        }
    }
}
