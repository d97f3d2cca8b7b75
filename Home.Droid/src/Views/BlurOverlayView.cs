/*
 * A single-task, transparent full-screen activity for the blur overlay, opened and closed through
 * the presenter with the animations named in its attribute. OnCreate inflates the layout and looks
 * up the close button and background view. It then binds them and starts the view model's initial
 * view command. The blur background is shown on resume and hidden on pause. Back presses go
 * through the view model's close command rather than the default finish.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Home.Core.ViewModels;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.AppCompat.Widget;
using MvvmCross.Platform;
using NativeServices.Abstractions.Services;
using NativeServices.Android.Services;

namespace Home.Droid.Views
{
    [Activity(LaunchMode = LaunchMode.SingleTask,
              Theme = "@style/Theme.TransparentFullScreen")]
    [AnimatedActivityPresentation(CallingActivityAnimation = 2131034132,
                                  ShowActivityAnimation = 2131034126,
                                  FinishActivityAnimation = 2131034127)]
    public class BlurOverlayView : MvxAppCompatActivity<BlurOverlayViewModel>
    {
        private AppCompatImageButton closeOverlayButton; //DataBinding referenced via MvvmCross. Do not remove! 
        private View backgroundView;            //DataBinding referenced via MvvmCross. Do not remove! 

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Portrait is locked only below API 26. On newer versions this translucent activity
            // leaves its orientation unset.
            if ((int)Build.VERSION.SdkInt < 26) //https://stackoverflow.com/questions/46651289/java-lang-illegalstateexception-only-fullscreen-opaque-activities-can-request-o
                RequestedOrientation = ScreenOrientation.Portrait;
            SetContentView(Resource.Layout.BlurOverlayView); 
            InitView();
            InitBindings();

            // The command is started without being awaited, so OnCreate returns while it runs.
            ViewModel.ShowInitialViewCommand.ExecuteAsync();
        }

        private void InitView()
        {
            // These lookups must come before InitBindings, which binds to the fields they set.
            closeOverlayButton = (AppCompatImageButton)FindViewById(Resource.Id.buttonCloseBlurOverlay);
            backgroundView = (View)FindViewById(Resource.Id.backgroundView);
        }

        private void InitBindings()
        {
            var bindingSet = this.CreateBindingSet<BlurOverlayView, BlurOverlayViewModel>();
            bindingSet.Bind(closeOverlayButton).For("Click").To(viewModel => viewModel.CloseOverlayCommand);
            // The background view is visible only while demo mode is active, and its background
            // color comes from the demo mode color.
            bindingSet.Bind(backgroundView).For("Visible").To(viewModel => viewModel.AppState.IsDemoModeActive);
            bindingSet.Bind(backgroundView).For(MvxViewBackgroundTargetBinding.PropertyName).To(viewModel => viewModel.Colors.DemoModeColor);
            bindingSet.Apply();
        }

        protected override void OnResume()
        { 
            base.OnResume();
            // Paired with HideBlurBackground in OnPause, so the blur is present only while this
            // activity is in the foreground.
            this.ShowBlurBackground();
        }

        protected override void OnPause() { 
            base.OnPause();
            this.HideBlurBackground();
        }

        /// <summary>
        /// base is not called, so the activity never finishes here by itself; closing is left to
        /// the command. With a null view model or command, the press does nothing.
        /// </summary>
        public override void OnBackPressed() { ViewModel?.CloseOverlayCommand?.ExecuteAsync(); }

        #pragma warning disable 
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The cast throws InvalidCastException unless the registered IPermissionService is an
            // AndroidPermissionService.
            AndroidPermissionService permissionService = (AndroidPermissionService)Mvx.Resolve<IPermissionService>();
            permissionService.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
