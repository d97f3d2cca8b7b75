/*
 * Messenger payload carrying a single on/off flag, set once in the constructor and read-only for
 * subscribers.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models
{
    public class DeleteModeChangedMessage : MvxMessage
    {
        public bool IsActive { get; private set; }

        public DeleteModeChangedMessage(object sender, bool isActive) : base(sender)
        {
            IsActive = isActive;
        }
    }
}
