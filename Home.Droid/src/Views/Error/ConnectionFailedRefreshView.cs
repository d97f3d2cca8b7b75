/*
 * Fragment for the connection-failed overlay, with a refresh button and a scan progress bar bound
 * to its view model. OnCreateView inflates the layout with binding support, stores the three views
 * in fields, translates the visible text, then declares and applies the bindings. InitUIElements
 * must run before Binding, because the bindings target the fields it fills. The background is tied
 * to the view model's demo-mode state and colour.
 */
using Android.OS;
using MvvmCross.Droid.Views.Attributes;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using Home.Core.ViewModels;
using Home.Core.ViewModels.Error;
using Home.Droid.Utils;
using Home.Droid.UIElements;
using Android.Runtime;
using Android.Widget;

namespace Home.Droid.Views.Error
{
    /// <summary>
    /// The Register name exposes the class to Android under that Java name; the presentation
    /// attribute puts the fragment into the GeneralDarkOverlay container of the
    /// BlurOverlayViewModel screen and allows it to be cached.
    /// </summary>
    [Register("ConnectionFailedRefreshView")]
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.GeneralDarkOverlay, IsCacheableFragment = true)]
    public class ConnectionFailedRefreshView : MvxFragment<ConnectionFailedRefreshViewModel>
    {
        private CircularProgressBar scanProgressBar;
        private Button refreshButton;
        private View background;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The layout is inflated with a null parent, so it is not attached here; the returned
            // view is attached by the fragment machinery.
            var ignoreInflatedView = this.BindingInflate(Resource.Layout.MvxFragment_ConnectionFailedRefreshView, null);

            InitUIElements(ignoreInflatedView);

            this.TranslateUI((ViewGroup)ignoreInflatedView);

            Binding();

            return ignoreInflatedView;
        }

        private void InitUIElements(View view)
        {
            background = view.FindViewById(Resource.Id.DemoModeBackground);

            scanProgressBar = view.FindViewById<CircularProgressBar>(Resource.Id.ProgressBarLoadingProportion);

            refreshButton = view.FindViewById<Button>(Resource.Id.ButtonRefresh);
        }

        void Binding()
        {
            var bindingSet = this.CreateBindingSet<ConnectionFailedRefreshView, ConnectionFailedRefreshViewModel>();
            // The background's visibility follows AppState.IsDemoModeActive, and its colour
            // follows Colors.DemoModeColor through the custom background target binding.
            bindingSet.Bind(background)
                      .For(v => v.Visibility)
                      .To(vm => vm.AppState.IsDemoModeActive);

            bindingSet.Bind(background)
                      .For(TargetBindings.MvxViewBackgroundTargetBinding.PropertyName)
                      .To(vm => vm.Colors.DemoModeColor);

            bindingSet.Bind(refreshButton).To(vm => vm.RetryCommand);
            // The button is bound twice: once to run RetryCommand and once to hide it
            // while IsScanning.
            bindingSet.Bind(refreshButton)
                      .For("Hidden")
                      .To(vm => vm.IsScanning);

            // The progress bar's visibility is driven directly by ScanProgress.
            bindingSet.Bind(scanProgressBar)
                      .For(v => v.Visibility)
                      .To(vm => vm.ScanProgress);


                      // None of the bindings declared above take effect until Apply runs, so it
                      // must stay last.
                      bindingSet.Apply();
        }
    }
}
