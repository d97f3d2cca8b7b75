/*
 * Messenger message that says whether the blur overlay should be shown (true) or hidden (false).
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Droid.Models
{
    public class ToggleBlurMessage : MvxMessage
    {
        public ToggleBlurMessage(object sender, bool isVisible) : base(sender)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }
}
