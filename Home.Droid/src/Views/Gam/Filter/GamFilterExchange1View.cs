/*
 * Shows the first filter-exchange screen as a fragment in the blur overlay's content frame, with a
 * next button and a root background that reflects demo mode. OnCreateView inflates the layout,
 * looks up the two views, translates the UI texts and then applies the bindings. Init has to run
 * before FromBinding, because the binding set targets the fields Init fills.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels.Gam.Filter;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;

namespace Home.Droid.Views.Gam.Filter
{
    [MvxFragmentPresentation(typeof(Core.ViewModels.BlurOverlayViewModel), Resource.Id.content_frame, false,
                             IsCacheableFragment = true,
                             EnterAnimation = Resource.Animation.fade_in,
                             ExitAnimation = Resource.Animation.fade_out,
                             PopEnterAnimation = Resource.Animation.fade_in,
                             PopExitAnimation = Resource.Animation.fade_out)]
    [Register("GamFilterExchange1View")]
    public class GamFilterExchange1View : MvxFragment<GamFilterExchange1ViewModel>
    {
        private View _view;
        private Button _btnNext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.XMLGamFilterExchange1, null);
            Init(view);
            // The texts are translated after the view lookup and before binding, over the whole
            // inflated tree.
            this.TranslateUI((ViewGroup)view);
            FromBinding();
            return view;
        }

        private void Init(View dv)
        {
            _view = dv.FindViewById(Resource.Id.baseLayout);
            _btnNext = dv.FindViewById<Button>(Resource.Id.filterExchange1BtnNext);
        }

        private void FromBinding()
        {
            var set = this.CreateBindingSet<GamFilterExchange1View, GamFilterExchange1ViewModel>();
            // No target property is named, so the button uses the default binding MvvmCross
            // registers for a Button, wired to LoadNextScreen.
            set.Bind(_btnNext).To(x => x.LoadNextScreen);
            // While demo mode is active the background takes the demo-mode colour; otherwise 0 is
            // passed to TranslateColor.
            set.Bind(_view).For(MvxViewBackgroundTargetBinding.PropertyName).TranslateColor(x => x.AppState.IsDemoModeActive ? x.Colors.DemoModeColor : 0);
            set.Apply();
        }
    }
}
