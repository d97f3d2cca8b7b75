using System.Threading.Tasks;
using Helper.Extensions;
using Home.Core.Models;
using Home.Core.Models.Messages;
using Home.Core.Services;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.ViewModels
{
    /// <summary>
    /// Base clase for all view models that use the Weltavia Device Core Service.
    /// This class abstracts away all disconnect handling in views (Pages, Popups, usw)
    /// that require a connected device.
    /// It automatically checks the state of the WeltaviaDeviceCoreService or
    /// closes the view if something went wrong.
    /// </summary>
    public abstract class BaseConnectedViewModel : BaseViewModel
    {
        private IWeltaviaDeviceCoreService _weltaviaDeviceService;
        private MvxSubscriptionToken disconnectSubscriptionToken;

        public override void ViewAppeared()
        {
            this.LogMethodCall();
            // Subscribes before the check, so a disconnect published while the view is shown also
            // reaches ConnectionLost.
            SubscribeDisconnectObserver();

            // Make sure this is executed on the main thread,
            // because the creator of this subclass could have used
            // an async method without specifying the ContinueWith(TaskOptions.FromCurrentThread) option
            InvokeOnMainThread(CheckConnectionOrMessageUser);

            base.ViewAppeared();
        }

        public override void ViewDisappeared()
        {
            this.LogMethodCall();
            // Unsubscribing here means hidden views ignore DisconnectMessage; ViewAppeared checks
            // the state again when they return.
            UnsubscribeDisconnectObserver();
            base.ViewDisappeared();
        }

        protected IWeltaviaDeviceCoreService WeltaviaDeviceCoreService
        {
            get
            {
                // Resolved once on first use and cached for the life of the view model.
                return _weltaviaDeviceService ?? (_weltaviaDeviceService = Mvx.Resolve<IWeltaviaDeviceCoreService>());
            }
        }

        /// <summary>
        /// Defaults: on disconnect, close silently with navigation; subclasses override to warn,
        /// delay, dismiss as popover or opt out.
        /// </summary>
        protected virtual bool ShouldShowDisconnectMessage => false;
        protected virtual int DisconnectMessageDelay => 0;
        protected virtual bool ShouldCloseOnDisconnect => true;
        protected virtual bool IsPopover => false;
        protected virtual bool ManagesDisconnects => false;

        protected bool IsConnected
        {
            get
            {
                return WeltaviaDeviceCoreService != null && WeltaviaDeviceCoreService.IsConnected;
            }
        }

        protected WeltaviaDevice CurrentConnectedDevice => WeltaviaDeviceCoreService?.CurrentConnectedDevice;

        private void SubscribeDisconnectObserver()
        {
            // The null check keeps repeated ViewAppeared calls from adding a second subscription.
            if (disconnectSubscriptionToken == null)
            {
                disconnectSubscriptionToken = Messenger.Subscribe<DisconnectMessage>(ConnectionLost);
            }
        }

        private void UnsubscribeDisconnectObserver()
        {
            if (disconnectSubscriptionToken != null)
            {
                Messenger.Unsubscribe<DisconnectMessage>(disconnectSubscriptionToken);
                disconnectSubscriptionToken = null;
            }
        }

        /// <summary>
        /// Async void so it can be passed to InvokeOnMainThread; does nothing while connected or
        /// when the subclass handles disconnects itself.
        /// </summary>
        protected async void CheckConnectionOrMessageUser()
        {
            this.LogMethodCall();

            // Message the user in case he wasn't already notified
            if (!IsConnected && !ManagesDisconnects)
            {
                if (ShouldShowDisconnectMessage)
                {
                    this.LogMethodCall("--> 1");
                    // The message is awaited before closing, so the screen stays open until the
                    // dialog returns.
                    await ShowDisconnectMessage(DisconnectMessageDelay);
                }

                if (ShouldCloseOnDisconnect)
                {
                    this.LogMethodCall("--> 2");
                    // Popovers are dismissed through a messenger broadcast instead of the
                    // navigation service close.
                    if (IsPopover)
                    {
                        Messenger.Publish(new DismissOverlayMessage(this));
                    }
                    else
                    {
                        await NavigationService.Close(this);
                    }
                }
            }
        }

        /// <summary>
        /// Messages can arrive off the UI thread, so the check is marshalled to the main thread
        /// before any dialog or navigation.
        /// </summary>
        protected virtual void ConnectionLost(DisconnectMessage message)
        {
            this.LogMethodCall();
            InvokeOnMainThread(() => { CheckConnectionOrMessageUser(); });
        }

        private async Task ShowDisconnectMessage(int delay){

            // With the default delay of 0 the dialog is shown without waiting.
            await Task.Delay(delay);

            await DialogService.ShowMessage(
                Loca["_key_connection_lost"].Value,
                Loca["_key_connection_lost_reconnect"].Value,
                Loca["_key_button_ok"].Value);

        }
    }

    /// <summary>
    /// Base clase for all view models that use the Weltavia Device Core Service.
    /// This class abstracts away all disconnect handling in views (Pages, Popups, usw)
    /// that require a connected device.
    /// It automatically checks the state of the WeltaviaDeviceCoreService or
    /// closes the view if something went wrong.
    /// This version is for views with a parameter
    /// </summary>
    public abstract class BaseConnectedViewModel<TParameter> : BaseConnectedViewModel, IMvxViewModel<TParameter>
    {
        /// <summary>
        /// Parameter variant; subclasses must implement Prepare to receive the navigation
        /// parameter.
        /// </summary>
        public abstract void Prepare(TParameter parameter);
    }
}
