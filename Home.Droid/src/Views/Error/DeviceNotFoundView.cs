/*
 * Shows the device-not-found overlay as a fragment inside the blur overlay's modal container, with
 * slide-in and slide-out animations. OnCreateView builds it in four steps: inflate, find the
 * views, translate, bind. The retry button runs RescanCommand, and the background view is visible
 * according to the demo-mode flag and is filled with the demo-mode color.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Home.Droid.Presentation;
using Home.Droid.Utils;
using Home.Droid.UIElements;
using Home.Core.ViewModels;
using Home.Core.ViewModels.Error;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using Home.Droid.TargetBindings;

namespace Home.Droid.Views.Error
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.modal_container, false, Resource.Animator.fragment_slide_in, Resource.Animator.fragment_slide_exit, Resource.Animator.fragment_slide_in, Resource.Animator.fragment_slide_exit, IsCacheableFragment = true)]
    [Register("DeviceNotFoundView")]
    public class DeviceNotFoundView : MvxFragment<DeviceNotFoundViewModel>
    {
        CircularProgressBar scannerCycle;
        Button button;
        View viewBackgroundColor;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Because the root is null, the layout is not attached to container here. The returned
            // view becomes the fragment's content, and the base call's return value is ignored.
            var view = this.BindingInflate(Resource.Layout.view_device_not_found_overlay, null);
            InitView(view);
            this.TranslateUI((ViewGroup)view);
            // This runs after InitView, because the binding set refers to the button and
            // background fields that InitView fills in.
            BindView();
            return view;
        }

        void InitView(View view)
        {
            //background view
            viewBackgroundColor = view.FindViewById(Resource.Id.view_background_color);

            //scanner
            scannerCycle = view.FindViewById<CircularProgressBar>(Resource.Id.view_background);
            // The ring's progress is set to 1f here and never updated in this class.
            scannerCycle.Progress = 1f;

            //button
            button = view.FindViewById<Button>(Resource.Id.button_retry);
        }

        void BindView()
        {
            var set = this.CreateBindingSet<DeviceNotFoundView, DeviceNotFoundViewModel>();

            set.Bind(button).To(vm => vm.RescanCommand);
            set.Bind(viewBackgroundColor).For(v => v.Visibility).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(viewBackgroundColor).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            set.Apply();
        }
    }
}
