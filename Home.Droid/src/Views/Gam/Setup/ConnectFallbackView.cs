/*
 * Fragment for the fallback connect step, where the user enters a device code and then connects.
 * OnCreateView inflates the layout, looks up the views, translates the UI and binds the code
 * field, the connect button and the demo-mode look. The editor-action listener on the code field
 * is attached later, in OnActivityCreated, once the host Activity is available. The serial field
 * is never bound; it is only handed to that listener.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FFImageLoading.Views;
using MvvmCross.Binding.BindingContext;
using Home.Core.ViewModels.Gam.Setup;
using MvvmCross.Droid.Support.V4;
using Home.Droid.Utils;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Views.Attributes;
using Home.Core.ViewModels;
using Binding = Home.Droid.TargetBindings;
using static Android.Views.View;

namespace Home.Droid.Views.Gam.Setup
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.BlurViewContent, false, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, IsCacheableFragment = true)]
    [Register("ConnectFallbackView")]
    public class ConnectFallbackView : MvxFragment<ConnectFallbackViewModel>
    {
        private Button _connectButton;
        private EditText _codeEditText;
        private EditText _serialEditText;
        private View _connectMainView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = this.BindingInflate(Resource.Layout.ConnectFallbackView, null);
            // FindViews must run before TranslateUI and SetupBindings, because the bindings and
            // the listener set later use these fields.
            this.FindViews(view);
            this.TranslateUI((ViewGroup)view);
            this.SetupBindings();
            return view;
        }

        private void FindViews(View view)
        {
            _serialEditText = view.FindViewById<EditText>(Resource.Id.SerialEditText);
            _codeEditText = view.FindViewById<EditText>(Resource.Id.DeviceCodeEditText);
            _connectButton = view.FindViewById<Button>(Resource.Id.ConnectButton);
            _connectMainView = view.FindViewById(Resource.Id.ConnectMainView);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // OnActivityCreated comes after OnCreateView, so _codeEditText and _serialEditText are
            // already filled in here, and Activity is set for the listener.
            _codeEditText.SetOnEditorActionListener(
                new EditTextActionListener(Activity, _serialEditText));
        }

        private void SetupBindings()
        {
            MvxFluentBindingDescriptionSet<ConnectFallbackView, ConnectFallbackViewModel> set = this.CreateBindingSet<ConnectFallbackView, ConnectFallbackViewModel>();
            // No target property is named here, so the EditText's default binding is used, linking
            // the entered text with DeviceCode.
            set.Bind(_codeEditText).To(vm => vm.DeviceCode);
            set.Bind(_connectButton).To(vm => vm.ConnectToDeviceCommand);
            // As on the other setup screens, the main view's visibility follows IsDemoModeActive
            // and its background follows DemoModeColor.
            set.Bind(_connectMainView).For(v => v.BindVisible()).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_connectMainView).For(Binding.MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            set.Apply();
        }
    }
}
