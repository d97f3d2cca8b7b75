/*
 * Shows a fragment in the blur overlay where the user names a device. OnCreateView inflates the
 * NameProduct layout, stores its widgets, translates the text and then binds the widgets to
 * NameProductViewModel. The widget fields are filled first because SetupBindings and
 * OnActivityCreated both read them. The image, name field and save button follow the view model's
 * device info and save command. A progress overlay is shown and tinted from the app's demo mode
 * state.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Home.Core.ViewModels.DeviceSetup;
using Home.Droid.Utils;
using Android.Views.InputMethods;
using Home.Core.ViewModels;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using Home.Droid.TargetBindings;

namespace Home.Droid.Views.DeviceSetup
{
    [MvxFragmentPresentation (typeof(BlurOverlayViewModel),Resource.Id.content_blur_frame,false, 2131034112, 2131034113, 2131034112, 2131034113, IsCacheableFragment = true)]
    [Register("NameProductView")]
    public class NameProductView : MvxFragment<NameProductViewModel>
    {
        ImageView _image;
        EditText _inputName;
        EditText _inputSerialNumber;
        Button _saveButton;
        View _progressOverlay;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflating through the binding context lets binding attributes in the layout attach
            // to this fragment's view model.
            var view = this.BindingInflate(Resource.Layout.NameProduct, null);

            PrepareView(view);

            this.TranslateUI((ViewGroup)view);

            SetupBindings();

            return view;
        }

        private void PrepareView(View view)
        {
            _progressOverlay = view.FindViewById(Resource.Id.progress_overlay);
            _image = view.FindViewById<ImageView>(Resource.Id.icon);
            _inputName = view.FindViewById<EditText>(Resource.Id.inputName);
            // The serial number field is looked up under the inputPassword id. It is only used as
            // the target passed to the name field's editor action listener.
            _inputSerialNumber = view.FindViewById<EditText>(Resource.Id.inputPassword);
            _saveButton = view.FindViewById<Button>(Resource.Id.actionButton);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // The listener takes the Activity as well as the serial number field, which is why it
            // is attached here rather than in OnCreateView.
            _inputName.SetOnEditorActionListener(new EditTextActionListener(Activity, _inputSerialNumber));
        }

        private void SetupBindings()
        {
            var set = this.CreateBindingSet<NameProductView, NameProductViewModel>();

            set.Bind(_image)
                .For(v => v.Drawable)
                .To(vm => vm.DeviceInfo.ImageName)
                .WithConversion(Constants.MvxNameToImageDrawableValueConverter);

            set.Bind(_inputName).To(vm => vm.DeviceInfo.UserSetName);
            set.Bind(_saveButton).To(vm => vm.SaveCommand);

            // The overlay is visible only while demo mode is active. The next binding paints it
            // with the demo mode color through a custom target binding registered under that
            // property name.
            set.Bind(_progressOverlay)
                .For(v => v.BindVisible())
                .To(vm => vm.AppState.IsDemoModeActive);
            
            set.Bind(_progressOverlay)
                .For(TargetBindings.MvxViewBackgroundTargetBinding.PropertyName)
                .To(vm => vm.Colors.DemoModeColor);

            // No binding takes effect until Apply, so every Bind must come before this call.
            set.Apply();
        }

        private void HideKeyboardFrom(EditText inputField)
        {
            InputMethodManager inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(inputField.WindowToken, 0);
        }
    }
}
