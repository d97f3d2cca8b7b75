/*
 * Messenger payload with no data beyond its sender; the message type alone is the signal.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models
{
    public class DismissOverlayMessage : MvxMessage
    {
        public DismissOverlayMessage(object sender) : base(sender) { }
    }
}
