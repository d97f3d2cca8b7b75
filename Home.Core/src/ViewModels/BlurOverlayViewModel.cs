/*
 * Hosts a child view model inside an overlay. Prepare stores the child, ShowInitialViewCommand
 * navigates to it and then starts listening, and CloseOverlayCommand closes the tracked child and
 * then the overlay itself. While listening, each navigation replaces the tracked child, so closing
 * targets the view model shown last, and a DismissOverlayMessage closes without cancelling it.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Home.Core.Models;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform.Logging;
using MvvmCross.Core.Navigation.EventArguments;

namespace Home.Core.ViewModels
{
    public class BlurOverlayViewModel : BaseViewModel<IMvxViewModel>
    {
        private MvxSubscriptionToken _subscriptionToken;
        /// <summary>
        /// Set by Prepare, then replaced on each AfterNavigate event once the initial view is
        /// shown.
        /// </summary>
        private IMvxViewModel _currentViewModel;

        public BlurOverlayViewModel()
        {
            ShowInitialViewCommand = new MvxAsyncCommand(showInitialView);
            CloseOverlayCommand = new MvxAsyncCommand(() => closeOverlay());
        }

        public override void Prepare(IMvxViewModel parameter)
        {
            _currentViewModel = parameter;
        }

        public IMvxAsyncCommand ShowInitialViewCommand { get; private set; }
        private async Task showInitialView()
        {
            await NavigationService.Navigate(_currentViewModel);
            // Listening begins only after the first navigation has been awaited.
            registerObserver();
        }

        public IMvxAsyncCommand CloseOverlayCommand { get; private set; }
        /// <summary>
        /// Passing false skips cancelling the child; the message-driven close does this.
        /// </summary>
        private async Task closeOverlay(bool userInteraction = true)
        {
            // Unsubscribing before the awaits stops a DismissOverlayMessage that arrives during
            // closing from starting another close.
            unregisterObserver();

            if (userInteraction)
            {
                cancelChildViewModel();
            }

            await NavigationService.Close(_currentViewModel);
            await NavigationService.Close(this);
        }

        private void registerObserver()
        {
            // The handler starts the close on a thread-pool task and does not await it.
            _subscriptionToken = Messenger.Subscribe<DismissOverlayMessage>((message) => { Task.Run(() => closeOverlay(false)); });
            NavigationService.AfterNavigate += childViewModelChanged;
        }
        private void unregisterObserver()
        {
            // The token is still null if the overlay is closed before the initial view was shown.
            if (_subscriptionToken != null)
            {
                Messenger.Unsubscribe<DismissOverlayMessage>(_subscriptionToken);
            }
            NavigationService.AfterNavigate -= childViewModelChanged;
        }
        private void childViewModelChanged(object sender, NavigateEventArgs e)
        {
            Log.Debug(e.ViewModel.GetType().FullName);
            _currentViewModel = e.ViewModel;
        }

        private void cancelChildViewModel()
        {
            // Only child view models implementing ICancelable are cancelled; others are just
            // closed.
            if (_currentViewModel != null && _currentViewModel is Interfaces.ICancelable)
            {
                ((Interfaces.ICancelable)_currentViewModel).Cancel();
            }
        }
    }
}
