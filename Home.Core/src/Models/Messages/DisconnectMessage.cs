/*
 * Messenger payload with no data beyond its sender; its type is the signal.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models.Messages
{
    public class DisconnectMessage : MvxMessage
    {
        public DisconnectMessage(object sender) : base(sender) { }
    }
}
