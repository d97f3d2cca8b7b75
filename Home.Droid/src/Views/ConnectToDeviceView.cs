/*
 * A fragment placed in the content_frame of the BlurOverlayViewModel view shows a ring of
 * connection progress, the device's name and family, and a confirmation image once the connection
 * succeeds. OnCreateView inflates a binding-aware layout, looks up the widgets, passes the root to
 * TranslateUI and applies the bindings. OnResume then starts ConnectToDeviceCommand, so a
 * connection attempt begins on every resume and not only the first time.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Home.Core.ViewModels;
using Home.Droid.TargetBindings;
using Home.Droid.UIElements;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Platform;

namespace Home.Droid.Views
{
    /// <summary>
    /// With addToBackStack false, pressing back does not return to this fragment.
    /// IsCacheableFragment lets the presenter reuse the fragment instance.
    /// </summary>
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), global::Home.Droid.Resource.Id.content_frame, addToBackStack: false,
    enterAnimation: global::Home.Droid.Resource.Animation.textfade_in, exitAnimation: global::Home.Droid.Resource.Animation.textfade_out,
    popEnterAnimation: global::Home.Droid.Resource.Animation.textfade_in, popExitAnimation: global::Home.Droid.Resource.Animation.textfade_out,
    IsCacheableFragment = true)]
    [Register("ConnectToDeviceView")]
    public class ConnectToDeviceView : MvxFragment<ConnectToDeviceViewModel>
    {
        #region UIComponents

        private CircularProgressBar ringProgressBar;
        private Android.Widget.ImageView confirmationCircle;

        private Android.Widget.TextView deviceName;
        private Android.Widget.TextView deviceFamily;

        private Android.Views.View background;

        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is ignored. The view that is returned is the one inflated just
            // below.
            base.OnCreateView(inflater, container, savedInstanceState);

            // build view
            var view = this.BindingInflate(Resource.Layout.view_connectToDevice, null);

            BindComponents(view);

            // This assumes the layout root is a ViewGroup. Any other root would make the cast
            // throw.
            this.TranslateUI((ViewGroup)view);

            InitBinding();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The task is not awaited, so OnResume returns at once, and the ConnectProgress and
            // ConnectionSuccess bindings report how the connection goes.
            ViewModel.ConnectToDeviceCommand.ExecuteAsync();
        }

        #region InitComponents

        private void BindComponents(View view)
        {
            // find views
            ringProgressBar = view.FindViewById<CircularProgressBar>(Resource.Id.progressbar);
            confirmationCircle = view.FindViewById<Android.Widget.ImageView>(Resource.Id.iv_confirmation);
            deviceName = view.FindViewById<Android.Widget.TextView>(Resource.Id.tv_deviceName);
            deviceFamily = view.FindViewById<Android.Widget.TextView>(Resource.Id.tv_deviceFamily);
            background = view.FindViewById<Android.Views.View>(Resource.Id.background);
        }

        private void InitBinding()
        {
            var set = this.CreateBindingSet<ConnectToDeviceView, ConnectToDeviceViewModel>();

            // ConnectProgress drives how far the ring is filled.
            set.Bind(ringProgressBar).For(bar => bar.Progress).To(vm => vm.ConnectProgress);
            // The confirmation image is visible only while ConnectionSuccess is true.
            set.Bind(confirmationCircle).For("Visible").To(vm => vm.ConnectionSuccess);

            set.Bind(deviceName).To(vm => vm.DeviceInfo.UserSetName);
            // The path goes through Value, so the text follows the translated string itself.
            set.Bind(deviceFamily).To(vm => vm.DeviceInfo.TranslatedDeviceFamily.Value);
            set.Bind(background).For("Visible").To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(background).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            set.Apply();
        }

        #endregion
    }
}
