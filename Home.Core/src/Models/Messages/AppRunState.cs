/*
 * Names two app run states: about to resign active, about to enter foreground.
 */
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models.Messages
{
    public enum AppRunState
    {
        WillResignActive, WillEnterForeground
    }
}
