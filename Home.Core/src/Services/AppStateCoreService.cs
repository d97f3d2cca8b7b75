/*
 * Tracks app-wide UI state and flips delete mode in response to messages. Each
 * ToggleDeleteButtonMessage inverts AppState.IsDeleteModeActive and then publishes a
 * DeleteModeChangedMessage carrying the new value.
 */
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.Services
{
    public class AppStateCoreService : IAppStateCoreService
    {
        public AppState AppState { get; private set; }
        private IMvxMessenger _messenger;
        /// <summary>
        /// Kept so the finalizer can unsubscribe this exact subscription.
        /// </summary>
        private MvxSubscriptionToken _toggleDeleteButtonToken;

        public AppStateCoreService(IMvxMessenger messenger)
        {
            _messenger = messenger;
            AppState = new AppState();
            addObserver();
        }

        ~AppStateCoreService()
        {
            removeObserver();
        }

        private void addObserver()
        {
            _toggleDeleteButtonToken = _messenger.Subscribe<ToggleDeleteButtonMessage>((message) =>
            {
                // The flip happens before the publish, so subscribers receive the updated value; a
                // toggle that starts at false publishes true.
                AppState.IsDeleteModeActive = !AppState.IsDeleteModeActive;
                _messenger.Publish(new DeleteModeChangedMessage(this, AppState.IsDeleteModeActive));
            });
        }

        private void removeObserver()
        {
            if (_messenger != null)
            {
                if (_toggleDeleteButtonToken != null)
                {
                    _messenger.Unsubscribe<ToggleDeleteButtonMessage>(_toggleDeleteButtonToken);
                }
            }
        }
    }
}
