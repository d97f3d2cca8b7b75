/*
 * Messenger payload with no data beyond its sender; its type is the signal.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models
{
    public class ToggleDeleteButtonMessage : MvxMessage
    {
        public ToggleDeleteButtonMessage(object sender) : base(sender) { }
        
    }
}
