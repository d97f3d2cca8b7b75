/*
 * Messenger payload carrying a single device GUID string, set once in the constructor and
 * read-only for subscribers.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models
{
    public class DeleteDeviceInfoMessage : MvxMessage
    {
        public string DeviceGUID { get; private set; }

        public DeleteDeviceInfoMessage(object sender, string deviceGuid) : base(sender)
        {
            DeviceGUID = deviceGuid;
        }
    }
}
