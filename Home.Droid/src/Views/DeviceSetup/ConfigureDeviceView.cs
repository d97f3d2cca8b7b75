/*
 * Shows device configuration progress as a cached fragment inside the blur overlay frame. It
 * inflates its layout, finds its child views, translates their texts and then binds them to the
 * view model. Each time the fragment resumes, it starts the view model's configure command. While
 * that runs, the bound progress value, done flag, setup text and demo mode overlay update the
 * screen.
 */
using System;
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
using Home.Droid.TargetBindings;
using Home.Droid.UIElements;
using Home.Droid.Utils;

namespace Home.Droid.Views.DeviceSetup
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.content_frame, IsCacheableFragment = true)]
    [Register(nameof(ConfigureDeviceView))]
    public class ConfigureDeviceView : MvxFragment<ConfigureDeviceViewModel>
    {
        private CircularProgressBar _circularProgressBar;
        private ImageView _doneImageView;
        private Button _doneButton;
        private View _demoOverlayView;
        private TextView _setupText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_configure_device, null);
            // InitView must run before SetupBinding because every binding targets a field that
            // InitView fills. TranslateUI works on the inflated view in between.
            this.InitView(view);
            this.TranslateUI(view);
            this.SetupBinding();
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // This runs on every resume, not only the first one. The returned task is not awaited,
            // so OnResume returns while configuration carries on.
            this.ViewModel.ConfigureDevice.ExecuteAsync();
        }

        private void InitView(View view)
        {
            _demoOverlayView = view.FindViewById(Resource.Id.disabledView);
            _circularProgressBar = view.FindViewById<CircularProgressBar>(Resource.Id.circularProgressBar);
            _doneImageView = view.FindViewById<ImageView>(Resource.Id.doneImageView);
            _doneButton = view.FindViewById<Button>(Resource.Id.doneButtonView);
            _setupText = view.FindViewById<TextView>(Resource.Id.setupText);
        }

        private void SetupBinding()
        {
            var set = this.CreateBindingSet<ConfigureDeviceView, ConfigureDeviceViewModel>();

            set.Bind(_circularProgressBar).For(cpb => cpb.Progress).To(vm => vm.ConfigurationProgress);

            // The done image and the done button both follow ConfigurationDone, so they appear
            // together once configuration finishes. The button then runs FinishCommand.
            set.Bind(_doneImageView).For(iv => iv.Visibility).To(vm => vm.ConfigurationDone);
            set.Bind(_doneButton).For(b => b.Visibility).To(vm => vm.ConfigurationDone);
            set.Bind(_doneButton).To(vm => vm.FinishCommand);

            // The overlay shows while demo mode is active and takes its background from the demo
            // mode colour.
            set.Bind(_demoOverlayView).For(v => v.Visibility).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_demoOverlayView).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            set.Bind(_setupText).To(vm => vm.SetupText.Value);

            set.Apply();
        }
    }
}
