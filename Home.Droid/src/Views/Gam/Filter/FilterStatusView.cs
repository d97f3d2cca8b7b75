/*
 * Shows filter status as an overlay activity bound to FilterStatusViewModel. OnCreate inflates the
 * layout, looks up the views, registers a blur observer on the root view, translates texts under
 * the content root and then applies the MvvmCross bindings. The observer's subscription token is
 * kept in a field from OnCreate until Dispose removes it, so those two calls form a pair. The
 * bindings supply the localized run-time label, the close and change-filter commands, filter usage
 * as progress, and the demo-mode visibility and color of an overlay view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels.Gam.Filter;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Plugins.Messenger;

namespace Home.Droid.Views.Gam.Filter
{
    /// <summary>
    /// Fades in on show and out on finish while the calling activity stays on screen behind it.
    /// SingleTop reuses an instance already on top instead of stacking a second one.
    /// </summary>
    [AnimatedActivityPresentation(FinishActivityAnimation = Resource.Animation.overlay_fade_out, 
        ShowActivityAnimation = Resource.Animation.overlay_fade_in, CallingActivityAnimation = Resource.Animation.overlay_stay_on_display)]
    [Activity(LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait)]
    public class FilterStatusView : MvxAppCompatActivity<FilterStatusViewModel>
    {
        private AppCompatImageButton _closeButton;
        private Button _changeFilterButton;
        private ProgressBar _progressBar;
        private TextView _filterRunTimeTextView;
        private View _nullView;
        private View _blurView;
        
        /// <summary>
        /// Holds the messenger subscription created by AddBlurViewEventObserver. It must live until
        /// Dispose so that the observer can be removed there.
        /// </summary>
        private MvxSubscriptionToken _token;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            SetContentView(Resource.Layout.activity_filter_status);
            
            InitView();

            // InitView must run first so that _blurView is set before it is handed to the
            // observer.
            this.AddBlurViewEventObserver(_blurView, out _token);

            var rootView = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            this.TranslateUI(rootView);
            
            CreateBindings();
        }

        #region setup

        /// <summary>
        /// Every lookup depends on the ids in activity_filter_status, so SetContentView has to run
        /// before this method.
        /// </summary>
        private void InitView()
        {
            
            _closeButton = FindViewById<AppCompatImageButton>(Resource.Id.imgClose);
            _closeButton.Visibility = ViewStates.Visible;
            
            _changeFilterButton = FindViewById<Button>(Resource.Id.filterStatus_changeFilter);
            
            _filterRunTimeTextView = FindViewById<TextView>(Resource.Id.filterRunTimeTextView);
            
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress);
            
            _nullView = FindViewById(Resource.Id.viewOverlay);
            
            _blurView = FindViewById(Resource.Id.root);
        }

        #endregion
        
        #region bindings

        private void CreateBindings()
        {
            var bindingSet = this.CreateBindingSet<FilterStatusView, FilterStatusViewModel>();

            bindingSet.Bind(_filterRunTimeTextView)
                .For(v => v.Text)
                .To(vm => vm.Loca["Filter_RunTime"].Value);
            
            bindingSet.Bind(_closeButton).For(v => v.BindClick())
                .To(vm => vm.CloseCommand);

            bindingSet.Bind(_changeFilterButton).For(v => v.BindClick())
                .To(vm => vm.ChangeFilterCommand);

            // Filter usage drives the progress bar through the converter whose class name is given
            // here.
            bindingSet.Bind(_progressBar).For(v => v.BindProgress())
                .To(vm => vm.DeviceDataPoints.FilterUsage).WithConversion(typeof(ProgressColorConverter).Name);
            
            bindingSet.Bind(_progressBar).For(v => v.BindProgress())
                .To(vm => vm.DeviceDataPoints.FilterUsage).WithConversion(typeof(ProgressColorConverter).Name);
            
            
            // The overlay view's visibility follows the demo-mode flag, and its background takes
            // the demo-mode color.
            bindingSet.Bind(_nullView).For(v => v.Visibility)
                .To(vm => vm.AppState.IsDemoModeActive);
            
            bindingSet.Bind(_nullView).For(MvxViewBackgroundTargetBinding.PropertyName)
                .To(vm => vm.Colors.DemoModeColor);
                

            bindingSet.Apply();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Only the managed dispose path removes the observer. The finalizer path goes straight
            // to the base.
            if (disposing)
            {
                this.RemoveBlurViewEventObserver(_token);
            }
            
            base.Dispose(disposing);
        }
    }
}
