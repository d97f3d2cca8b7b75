/*
 * Shows and hides a blur overlay through the MvvmCross messenger. Any context can publish a show
 * or hide message, and a screen that owns the overlay view subscribes so that the view follows
 * those messages. The caller must keep the token returned through out and pass it to
 * RemoveBlurViewEventObserver to stop the updates.
 */
using Android.Content;
using Android.Views;
using Home.Droid.Models;
using MvvmCross.Plugins.Messenger;

namespace Home.Droid.Utils
{
    public static class BlurOverlayExtension
    {
        public static void ShowBlurBackground(this Context context)
        {
            IMvxMessenger messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new ToggleBlurMessage(context, true));
        }

        public static void HideBlurBackground(this Context context)
        {
            IMvxMessenger messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new ToggleBlurMessage(context, false));
        }

        public static void AddBlurViewEventObserver(this Context context, View BlurView, out MvxSubscriptionToken token)
        {
            IMvxMessenger messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
            // The view is Visible on show and Gone on hide, so a hidden overlay takes no layout
            // space. Any exception from setting visibility is swallowed.
            void action(ToggleBlurMessage message)
            {
                try
                {
                    if (message.IsVisible)
                    {
                        BlurView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        BlurView.Visibility = ViewStates.Gone;
                    }
                }
                catch
                { }
            }

            token = messenger.Subscribe<ToggleBlurMessage>(action);
        }

        public static void RemoveBlurViewEventObserver(this Context context, MvxSubscriptionToken token)
        {
            // A null token is ignored, so removal can run even if no observer was added.
            if (token != null)
            {
                IMvxMessenger messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
                messenger.Unsubscribe<ToggleBlurMessage>(token);
            }
        }
    }
}
