/*
 * Builds the firmware recovery screen as an MvvmCross fragment bound to FirmwareRecoveryViewModel.
 * OnCreateView inflates the layout and caches five views, translates the text, then wires
 * bindings. The root's visibility and background follow the view model's demo-mode state. The
 * progress bar, recover button, title and description follow the recovery state.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels;
using Home.Core.ViewModels.FirmwareUpdate;
using Home.Droid.TargetBindings;
using Home.Droid.UIElements;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;

namespace Home.Droid.Views.FirmwareUpdate
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.mainContent, false,
        Resource.Animation.fade_in, Resource.Animation.fade_out, Resource.Animation.fade_in, Resource.Animation.fade_out,
        IsCacheableFragment = true)]
    [Register("FirmwareRecoveryView")]
    public class FirmwareRecoveryView : MvxFragment<FirmwareRecoveryViewModel>
    {
        /// <summary>
        /// Set by BindReferences and read by SetupBindings, so they must be assigned before
        /// bindings are built.
        /// </summary>
        View _root;
        CircularProgressBar _progressBar;
        Button _button;
        TextView _title;
        TextView _description;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.view_firmwareRecovery, null);

            // Must run before SetupBindings, or the binding set would target null fields.
            BindReferences(view);

            // The cast assumes the inflated layout's root is a ViewGroup; any other root type
            // throws InvalidCastException.
            this.TranslateUI((ViewGroup)view);

            SetupBindings();

            return view;
        }

        private void BindReferences(View view)
        {
            _root = view.FindViewById(Resource.Id.rootView);

            _progressBar = view.FindViewById<CircularProgressBar>(Resource.Id.progressBar);
            _button = view.FindViewById<Button>(Resource.Id.recoverButton);
            _title = view.FindViewById<TextView>(Resource.Id.title);
            _description = view.FindViewById<TextView>(Resource.Id.desciption);
        }

        private void SetupBindings()
        {
            var bindingSet = this.CreateBindingSet<FirmwareRecoveryView, FirmwareRecoveryViewModel>();

            bindingSet.Bind(_root)
                  .For("IsVisible")
                  .To(vm => vm.AppState.IsDemoModeActive);

            bindingSet.Bind(_root).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            bindingSet.Bind(_progressBar).For(v => v.Progress).To(vm => vm.Progress);
            bindingSet.Bind(_button).To(vm => vm.RecoverDevicesCommand);
            // The button is enabled through NegateValueConverter applied to IsRecoveryRunning,
            // which blocks repeat taps while recovery is active.
            bindingSet.Bind(_button).For("Enabled").To(vm => vm.IsRecoveryRunning).WithConversion<Core.ValueConvertors.NegateValueConverter>();

            bindingSet.Bind(_description).To(vm => vm.Description);
            bindingSet.Bind(_title).For(v => v.Text).To(vm => vm.Title);

            // Apply goes last; none of the bindings declared above take effect until it is called.
            bindingSet.Apply();
        }
    }
}
