/*
 * Fragment for the Connect2 setup step, shown in the blur overlay container. It binds a circular
 * progress bar and the demo-mode look of the main view. It starts the view model's
 * connect-and-continue command whenever the fragment resumes. The view is built in OnCreateView,
 * and the command runs later in OnResume, after the bindings are already in place.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using Home.Core.ViewModels.Gam.Setup;
using MvvmCross.Droid.Support.V4;
using Home.Core.ViewModels;
using MvvmCross.Droid.Views.Attributes;
using Home.Droid.UIElements;
using Home.Droid.Utils;

namespace Home.Droid.Views.Gam.Setup
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.BlurViewContent, false, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, IsCacheableFragment = true)]
    [Register("Connect2View")]
    public class Connect2View : MvxFragment<Connect2ViewModel>
    {
        private CircularProgressBar _connectProgress;
        private View _connectMainView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.Connect2View, null);
            this.FindViews(view);
            this.TranslateUI((ViewGroup)view);
            this.SetupBindings();
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Because this runs in OnResume and not OnCreateView, the connect attempt starts again
            // each time the fragment comes back to the foreground, not only when its view is first
            // created.
            ViewModel.ConnectAndShowNextScreenCommand.ExecuteAsync();
        }

        private void FindViews(View v)
        {
            _connectMainView = v.FindViewById(Resource.Id.ConnectMainView);
            _connectProgress = v.FindViewById<CircularProgressBar>(Resource.Id.ConnectProgress);
        }

        private void SetupBindings()
        {
            MvxFluentBindingDescriptionSet<Connect2View, Connect2ViewModel> set = this.CreateBindingSet<Connect2View, Connect2ViewModel>();
            // The progress bar's Radius property is bound directly to ConnectProgress, so progress
            // is drawn by changing the radius.
            set.Bind(_connectProgress).For(v => v.Radius).To(vm => vm.ConnectProgress);
            // The main view's visibility follows AppState.IsDemoModeActive, and its background
            // follows Colors.DemoModeColor through the background target binding.
            set.Bind(_connectMainView).For(v => v.BindVisible()).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_connectMainView).For(TargetBindings.MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            set.Apply();
        }
    }
}
