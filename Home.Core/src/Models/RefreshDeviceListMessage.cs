/*
 * Messenger payload with no data beyond its sender; its type is the signal.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models
{
    public class RefreshDeviceListMessage : MvxMessage
    {
        public RefreshDeviceListMessage(object sender) : base(sender) { }
    }
}
