/*
 * Overlay fragment whose one button runs CloseOverlayCommand, over a background that reflects demo
 * mode. OnCreateView follows the same sequence as the connection-failed view: it inflates with
 * binding support, looks up the views, translates the text, then binds. Unlike that view, this
 * progress bar is not bound and only gets a fixed value when it is created.
 */
using Android.OS;
using MvvmCross.Droid.Views.Attributes;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using Android.Runtime;
using Home.Core.ViewModels;
using Home.Core.ViewModels.Error;
using Home.Droid.Utils;
using Home.Droid.UIElements;
using Android.Widget;

namespace Home.Droid.Views.Error
{
    [Register("EnableBTView")]
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.GeneralDarkOverlay, IsCacheableFragment = true)]
    public class EnableBTView : MvxFragment<EnableBTViewModel>
    {
        private CircularProgressBar loadingProportionProgressBar;
        private Button enableBTButton;
        private View background;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A null parent keeps the inflated view detached until the fragment returns it.
            var ignoreInflatedView = this.BindingInflate(Resource.Layout.MvxFragment_EnableBTView, null);

            InitUIElements(ignoreInflatedView);

            this.TranslateUI((ViewGroup)ignoreInflatedView);

            Binding();

            return ignoreInflatedView;
        }

        private void InitUIElements(View view)
        {
            background = view.FindViewById(Resource.Id.DemoModeBackground);

            loadingProportionProgressBar = view.FindViewById<CircularProgressBar>(Resource.Id.ProgressBarLoadingProportion);
            // The progress is set once to 1 here and never updated afterwards, so the bar shows a
            // static value.
            loadingProportionProgressBar.Progress = 1;

            enableBTButton = view.FindViewById<Button>(Resource.Id.ButtonEnableBT);    
        }

        void Binding()
        {
            var bindingSet = this.CreateBindingSet<EnableBTView, EnableBTViewModel>();
            // This button is bound only to the command; nothing in the bindings hides it.
            bindingSet.Bind(enableBTButton).To(vm => vm.CloseOverlayCommand);

            bindingSet.Bind(background)
                      .For(TargetBindings.MvxViewBackgroundTargetBinding.PropertyName)
                      .To(vm => vm.Colors.DemoModeColor);

            bindingSet.Bind(background)
                      .For(v => v.Visibility)
                      .To(vm => vm.AppState.IsDemoModeActive);

            // Apply activates every binding declared above, so it must run after all of them.
            bindingSet.Apply();
        }
    }
}
