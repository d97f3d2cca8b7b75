/*
 * Messenger payload carrying whether demo mode is active, set once in the constructor and
 * read-only for subscribers.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models
{
    public class AppModeChangedMessage : MvxMessage
    {
        public bool IsDemoModeActive { get; private set; }

        public AppModeChangedMessage(object sender, bool isDemoModeActive) : base(sender)
        {
            IsDemoModeActive = isDemoModeActive;
        }
    }
}
