/*
 * Shows the product password step as a cached fragment in the blur overlay frame, in the same
 * order as the other setup screens: inflate, find child views, translate, then bind. The typed
 * password flows to the view model's Password, and the done button runs the password check
 * command. The device image and error message on screen come from the view model's state.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Droid.Support.V4;
using Home.Core.ViewModels;
using Home.Core.ViewModels.DeviceSetup;
using Home.Core.Models;
using Home.Droid.TargetBindings;
using Home.Droid.UIElements;
using Home.Droid.Utils;

namespace Home.Droid.Views.DeviceSetup
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.content_frame, IsCacheableFragment = true)]
    [Register(nameof(ProductPasswordView))]
    public class ProductPasswordView : MvxFragment<ProductPasswordViewModel>
    {
        private View _demoOverlayView;
        private ImageView _imageView;
        private Button _doneButton;
        private TextView _errorMessageText;
        private EditText _passwordEditText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_product_password, null);
            // The fields found here are the targets of SetupBinding, so this call must come first.
            this.InitView(view);
            this.TranslateUI(view);
            this.SetupBinding();
            return view;
        }

        private void InitView(View view)
        {
            _demoOverlayView = view.FindViewById(Resource.Id.disabledView);
            _imageView = view.FindViewById<ImageView>(Resource.Id.imageView);
            _doneButton = view.FindViewById<Button>(Resource.Id.doneButton);
            _errorMessageText = view.FindViewById<TextView>(Resource.Id.errorMessageText);
            _passwordEditText = view.FindViewById<EditText>(Resource.Id.passwordEditText);
        }

        private void SetupBinding()
        {
            var set = this.CreateBindingSet<ProductPasswordView, ProductPasswordViewModel>();

            set.Bind(_demoOverlayView).For(v => v.Visibility).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_demoOverlayView).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            // The device image name is passed through ImageValueConverter with a null parameter
            // and set on the view's Image target property.
            set.Bind(_imageView).For("Image").To(vm => vm.DeviceInfo.ImageName).WithConversion<ImageValueConverter>(null);

            // The password field is the only input on this screen. The done button runs
            // CheckPasswordAndContinue, and any error text shown comes from ErrorMessage.Value.
            set.Bind(_passwordEditText).To(vm => vm.Password);
            set.Bind(_errorMessageText).To(vm => vm.ErrorMessage.Value);
            set.Bind(_doneButton).To(vm => vm.CheckPasswordAndContinue);
            set.Apply();
        }
    }
}
