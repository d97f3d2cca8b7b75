/*
 * Runs the firmware-update screen as an Android activity bound to UpdateFirmwareViewModel.
 * OnCreate inflates the layout, translates its text, finds the controls, binds them, and then asks
 * the view model to check for an update. That order matters: controls must exist before binding,
 * and bindings must be live before the check publishes results. The view model switches fullscreen
 * mode through two interactions. Their handlers move onto the UI thread and flip a flag, which
 * also makes the back button do nothing while it is set.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels.FirmwareUpdate;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;
using Helper.Interface;

namespace Home.Droid.Views
{
    /// <summary>
    /// SingleTop reuses this activity when it is launched again while on top, instead of stacking a
    /// second copy.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    [AnimatedActivityPresentation(CallingActivityAnimation = Resource.Animation.abc_popup_enter,
                                  ShowActivityAnimation = Resource.Animation.abc_slide_in_bottom,
                                  FinishActivityAnimation = Resource.Animation.abc_slide_out_bottom)]
    public class UpdateFirmwareView : MvxAppCompatActivity<UpdateFirmwareViewModel>
    {
        private View mBackgroundView;
        private TextView mHeader;
        private TextView mMessage;
        private TextView mFirmwareVersion;
        private ProgressBar mProgress;
        private Button mUpdateButton;
        private Android.Support.V7.Widget.AppCompatImageButton mSyncAnimatedImageButton;

        /// <summary>
        /// Set only by EnterFullScreenMode and cleared only by LeaveFullScreenMode; OnBackPressed
        /// reads it to ignore back presses while it is true.
        /// </summary>
        private bool mIsInFullscreenMode;

        private IMvxInteraction<object> mEnterFullScreenModeInteraction;

        public IMvxInteraction<object> EnterFullScreenModeInteraction
        {
            get => mEnterFullScreenModeInteraction;
            set
            {
                // Detaches the handler from any previous interaction before replacing it, so a
                // rebinding does not leave the old object raising the same handler.
                if (mEnterFullScreenModeInteraction != null)
                    mEnterFullScreenModeInteraction.Requested -= EnterFullScreenModeInteraction_Requested;

                mEnterFullScreenModeInteraction = value;
                mEnterFullScreenModeInteraction.Requested += EnterFullScreenModeInteraction_Requested;
            }
        }

        private void EnterFullScreenModeInteraction_Requested(object sender, MvvmCross.Platform.Core.MvxValueEventArgs<object> e)
        {
            // Views may only be changed on the UI thread, so the work is posted through
            // RunOnUiThread whatever thread raised Requested.
            RunOnUiThread(EnterFullScreenMode);
        }

        private IMvxInteraction<object> mLeaveFullScreenModeInteraction;

        public IMvxInteraction<object> LeaveFullScreenModeInteraction
        {
            get => mLeaveFullScreenModeInteraction;
            set
            {
                if (mLeaveFullScreenModeInteraction != null)
                    mLeaveFullScreenModeInteraction.Requested -= LeaveFullScreenModeInteraction_Requested;

                mLeaveFullScreenModeInteraction = value;
                mLeaveFullScreenModeInteraction.Requested += LeaveFullScreenModeInteraction_Requested;
            }
        }

        private void LeaveFullScreenModeInteraction_Requested(object sender, MvvmCross.Platform.Core.MvxValueEventArgs<object> e)
        {
            RunOnUiThread(LeaveFullScreenMode);
        }


        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.view_updatefirmware);

            var rootView = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            // Runs after SetContentView so the inflated views under the content root exist to be
            // translated.
            this.TranslateUI(rootView);

            /* Instantiate controls */
            InstantiateControls();

            /* Create MVVM Binding Control */
            CreateBindingControls();

            /* Check if update is available */
            ViewModel.CheckUpdateAvailableCommand.Execute();
        }

        /// <summary>
        /// base.OnBackPressed is never called, so closing always goes through CloseCommand; in
        /// fullscreen mode the press is swallowed entirely.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!mIsInFullscreenMode)
                ViewModel.CloseCommand.ExecuteAsync();
        }

        private void InstantiateControls()
        {
            /* Background */
            mBackgroundView = FindViewById(Resource.Id.view_background);

            /* Central View */
            mMessage = FindViewById<TextView>(Resource.Id.txt_Message);
            mHeader = FindViewById<TextView>(Resource.Id.textHeader);

            mSyncAnimatedImageButton = FindViewById<Android.Support.V7.Widget.AppCompatImageButton>(Resource.Id.anim_sync);
            // The close control starts visible; EnterFullScreenMode hides it and
            // LeaveFullScreenMode shows it again.
            mSyncAnimatedImageButton.Visibility = ViewStates.Visible;
            mFirmwareVersion = FindViewById<TextView>(Resource.Id.txt_FirmwareVersion);
            mProgress = FindViewById<ProgressBar>(Resource.Id.pb_Progress);
            mUpdateButton = FindViewById<Button>(Resource.Id.btn_UpdateFirmware);
        }

        private void CreateBindingControls()
        {
            var bindingSet = this.CreateBindingSet<UpdateFirmwareView, UpdateFirmwareViewModel>();
            // The message text is looked up through the view model's localization indexer rather
            // than set from resources.
            bindingSet.Bind(mMessage).For(nameof(mMessage.Text)).To(vm => vm.Loca[LocaKey.view_updatefirmware_Message].Value);

            bindingSet.Bind(mHeader).For(nameof(mHeader.Text)).To(vm => vm.FirmwareVersion);

            // The demo-mode background's visibility follows IsDemoModeActive and its color follows
            // DemoModeColor through a custom target binding.
            bindingSet.Bind(mBackgroundView).For(nameof(mBackgroundView.Visibility)).To(vm => vm.AppState.IsDemoModeActive);
            bindingSet.Bind(mBackgroundView).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            // The animated sync button works as the close control by binding its Command to
            // CloseCommand.
            bindingSet.Bind(mSyncAnimatedImageButton).For("Command").To(vm => vm.CloseCommand);
            bindingSet.Bind(mFirmwareVersion).To(vm => vm.ProgressText.Value);
            bindingSet.Bind(mProgress).For(nameof(mProgress.Progress)).To(vm => vm.Progress);
            // The progress bar and update button share IsUpdateAvailable, so both appear or hide
            // together until fullscreen mode overrides them directly.
            bindingSet.Bind(mProgress).For(nameof(mProgress.Visibility)).To(vm => vm.IsUpdateAvailable);

            bindingSet.Bind(mUpdateButton).To(vm => vm.StartUpdateCommand);
            bindingSet.Bind(mUpdateButton).For(nameof(mUpdateButton.Visibility)).To(vm => vm.IsUpdateAvailable);

            // OneWay pushes the view model's interaction objects into the property setters above,
            // which is where the fullscreen handlers get subscribed.
            bindingSet.Bind(this).For(x => x.EnterFullScreenModeInteraction).To(vm => vm.EnterFullScreenModeInteraction).OneWay();
            bindingSet.Bind(this).For(x => x.LeaveFullScreenModeInteraction).To(vm => vm.LeaveFullScreenModeInteraction).OneWay();
            bindingSet.Apply();
        }

        private void EnterFullScreenMode()
        {
            // The guard makes a repeated enter request a no-op.
            if (mIsInFullscreenMode)
                return;

            mIsInFullscreenMode = true;

            // Only the update button and close control are hidden; the progress bar stays visible
            // to show progress.
            mUpdateButton.Visibility = ViewStates.Gone;
            mSyncAnimatedImageButton.Visibility = ViewStates.Gone;
        }

        private void LeaveFullScreenMode()
        {
            if (!mIsInFullscreenMode)
                return;

            mIsInFullscreenMode = false;

            // Restores the close control and hides the progress bar; the update button stays gone.
            // A later IsUpdateAvailable change can still reset both through their bindings.
            mSyncAnimatedImageButton.Visibility = ViewStates.Visible;
            mProgress.Visibility = ViewStates.Gone;
        }
    }
}
