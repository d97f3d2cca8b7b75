/*
 * Shows the connection-failed overlay as a fragment in the blur overlay's modal container, with
 * slide animations on the way in and out. OnCreateView inflates the layout, finds the views,
 * translates the text and then binds them. The retry button runs RetryCommand, and the background
 * view is shown or hidden by the demo-mode flag and tinted with the demo-mode color.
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
    [Register("ConnectionFailedView")]
    public class ConnectionFailedView : MvxFragment<ConnectionFailedViewModel>
    {
        CircularProgressBar scannerCycle;
        Button button;
        View viewBackgroundColor;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The layout is inflated with a null root, so it is not attached to container here.
            // The view returned below is what gets shown, and the base call's result is discarded.
            var view = this.BindingInflate(Resource.Layout.view_connection_failed_overlay, null);
            InitView(view);
            this.TranslateUI((ViewGroup)view);
            // Binding has to follow InitView, because the binding set targets the fields that
            // InitView assigns.
            BindView();
            return view;
        }

        void InitView(View view)
        {
            //background view
            viewBackgroundColor = view.FindViewById(Resource.Id.view_background_color);

            //scanner
            scannerCycle = view.FindViewById<CircularProgressBar>(Resource.Id.view_background);
            // The progress is set once to 1f, and nothing else in this class changes it.
            scannerCycle.Progress = 1f;

            //button
            button = view.FindViewById<Button>(Resource.Id.button_retry);
        }

        void BindView()
        {
            var set = this.CreateBindingSet<ConnectionFailedView, ConnectionFailedViewModel>();

            set.Bind(button).To(vm => vm.RetryCommand);
            set.Bind(viewBackgroundColor).For(v => v.Visibility).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(viewBackgroundColor).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            set.Apply();
        }
    }
}
