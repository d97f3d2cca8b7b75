/*
 * Fragment for the ClosePlate setup step, shown inside the blur overlay's BlurViewContent
 * container with fade animations. OnCreateView inflates the layout with bindings, looks up the
 * views, translates the UI text and applies the bindings, in that order. The button runs the view
 * model's ShowNameProductViewCommand. The main view's visibility and background follow the
 * demo-mode state and colour.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using Home.Core.ViewModels.Gam.Setup;
using MvvmCross.Droid.Support.V4;
using Home.Core.ViewModels;
using MvvmCross.Droid.Views.Attributes;
using Home.Droid.Utils;
using Binding = Home.Droid.TargetBindings;

namespace Home.Droid.Views.Gam.Setup
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.BlurViewContent, false, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, IsCacheableFragment = true)]
    [Register("ClosePlateView")]
    public class ClosePlateView : MvxFragment<ClosePlateViewModel>
    {
        private View _plateMainView;
        private Button _backButton;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Views are found before TranslateUI and SetupBindings run, because both work on the
            // fields or the view tree set up here.
            View view = this.BindingInflate(Resource.Layout.ClosePlateView, null);
            this.FindViews(view);
            this.TranslateUI((ViewGroup)view);
            this.SetupBindings();
            return view;
        }

        private void FindViews(View v)
        {
            _plateMainView = v.FindViewById(Resource.Id.ConnectMainView);
            // The back button is looked up by the ConnectButton id and, like the main view, reuses
            // the Connect layout ids.
            _backButton = v.FindViewById<Button>(Resource.Id.ConnectButton);
        }

        private void SetupBindings()
        {
            MvxFluentBindingDescriptionSet<ClosePlateView, ClosePlateViewModel> set = this.CreateBindingSet<ClosePlateView, ClosePlateViewModel>();
            set.Bind(_backButton).To(vm => vm.ShowNameProductViewCommand);
            // The main view's visibility tracks AppState.IsDemoModeActive through BindVisible, and
            // its background is bound by property name to the demo-mode colour, so both update
            // whenever the demo state changes.
            set.Bind(_plateMainView).For(v => v.BindVisible()).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_plateMainView).For(Binding.MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            set.Apply();
        }
    }
}
