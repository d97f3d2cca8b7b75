/*
 * Shows the second filter-exchange screen as a fragment in the blur overlay's content frame, built
 * from a next button and a root background that follows demo mode. OnCreateView inflates the
 * layout, finds the two views, translates the texts and then applies the bindings. Init must run
 * before FromBinding, because the binding set refers to the fields Init assigns.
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
    [Register("GamFilterExchange2View")]
    public class GamFilterExchange2View : MvxFragment<GamFilterExchange2ViewModel>
    {
        private View _view;
        private Button _btnNext;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.XMLGamFilterExchange2, null);
            Init(view);
            // The texts are translated after the view lookup and before the bindings are applied,
            // across the whole inflated tree.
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
            var set = this.CreateBindingSet<GamFilterExchange2View, GamFilterExchange2ViewModel>();
            // With no target property named, the button's default MvvmCross Button binding
            // connects it to LoadNextScreen.
            set.Bind(_btnNext).To(x => x.LoadNextScreen);
            // The background uses the demo-mode colour when demo mode is on, and 0 otherwise,
            // passed through TranslateColor.
            set.Bind(_view).For(MvxViewBackgroundTargetBinding.PropertyName).TranslateColor(x => x.AppState.IsDemoModeActive ? x.Colors.DemoModeColor : 0);
            set.Apply();
        }
    }
}
