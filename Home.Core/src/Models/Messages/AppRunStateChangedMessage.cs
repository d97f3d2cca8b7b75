/*
 * Messenger payload announcing a new AppRunState, optionally carrying an Action callback;
 * OnFinishedHandler stays null when the sender passes none.
 */
using System;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Models.Messages
{

    public class AppRunStateChangedMessage : MvxMessage
    {
        public Action OnFinishedHandler { get; private set; }
        public AppRunState RunState { get; private set; }

        public AppRunStateChangedMessage(object sender, AppRunState runState, Action onFinishedHandler = null) : base(sender)
        {
            RunState = runState;
            OnFinishedHandler = onFinishedHandler;
        }
    }
}
