/*
 * Shows a circular progress bar that follows the view model's scan progress and recolours its root
 * for demo mode. OnCreateView inflates the layout, looks up the two views, translates the UI and
 * then binds them. The scan itself starts in OnResume rather than OnCreateView. Because the
 * fragment is cacheable, its view and bindings can be reused, while each resume starts another
 * scan.
 */
using Android.App;
using Home.Core.ViewModels;
using Android.Widget;
using MvvmCross.Platform.UI;
using MvvmCross.Binding.BindingContext;
using Home.Droid.UIElements;
using Home.Droid.Utils;
using MvvmCross.Droid.Views.Attributes;
using Home.Core.Services.Interfaces;
using MvvmCross.Platform.IoC;
using TargetBinding = Home.Droid.TargetBindings.MvxViewBackgroundTargetBinding;
using MvvmCross.Droid.Support.V4;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Content.Res;
using Android.Content;
using Android.Graphics;
using System;
using Android.Animation;
using Android.Util;
using App = Android.App.Application;
using Home.Core;

namespace Home.Droid.Views
{
    [RegisterAttribute("DeviceScanView")]
    [MvxFragmentPresentationAttribute(typeof(BlurOverlayViewModel),
                                    Resource.Id.content_frame, // The ID of the container view where the fragment will be shown
                                    false, // The fragment is not added to the back stack
                                    Resource.Animation.abc_fade_in,
                                    Resource.Animation.abc_fade_out,
                                    Resource.Animation.abc_fade_in,
                                    Resource.Animation.abc_fade_out,
                                    int.MinValue,
                                    null,
                                    false,
                                    IsCacheableFragment = true)]
    public class DeviceScanView : MvxFragment<DeviceScanViewModel>
    {
        private CircularProgressBar scanProgressBar;
        private View rootView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // With a null parent, the layout is not attached to the container, and the returned
            // view is the fragment's root.
            var ignored = this.BindingInflate(Resource.Layout.DeviceScan_View, null);
            Initialise(ignored);
            this.TranslateUI((ViewGroup)ignored);
            Setup();
            return ignored;
        }

        private void Initialise(View view)
        {
            rootView = view.FindViewById(Resource.Id.DeviceScan_Root);
            scanProgressBar = view.FindViewById<CircularProgressBar>(Resource.Id.scanProgress);

        }

        private void Setup()
        {
            var set = this.CreateBindingSet<DeviceScanView, DeviceScanViewModel>();
            // The bar's Progress is updated whenever the view model raises a change for
            // ScanProgress.
            set.Bind(scanProgressBar).For(bar => bar.Progress).To(vm => vm.ScanProgress);
            set.Bind(rootView).For("").To(vm => vm.AppState.IsDemoModeActive);
            // The root background takes DemoModeColor through the custom background target
            // binding.
            set.Bind(rootView).For(TargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            set.Apply();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Passes 700 as the command parameter and does not await the call, so OnResume returns
            // while the scan runs. Progress then reaches the bar only through the ScanProgress
            // binding.
            ViewModel.ScanForDevicesCommand.ExecuteAsync(700);
        }


    }
}
