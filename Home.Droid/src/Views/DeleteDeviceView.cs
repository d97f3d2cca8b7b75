/*
 * A fragment placed in the blur overlay's content frame shows a delete button and a circular
 * progress ring. OnCreateView inflates a binding-aware layout, looks up the widgets, passes the
 * root to TranslateUI and applies the bindings. The button is bound to DeleteCommand, and the
 * demo-mode background follows the app state the same way as on the other device screens.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels;
using Home.Droid.TargetBindings;
using Home.Droid.UIElements;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Core.ViewModels;

namespace Home.Droid.Views
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), global::Home.Droid.Resource.Id.content_frame, addToBackStack: false,
        enterAnimation: global::Home.Droid.Resource.Animation.abc_fade_in, exitAnimation: global::Home.Droid.Resource.Animation.abc_fade_out,
        popEnterAnimation: global::Home.Droid.Resource.Animation.abc_fade_in, popExitAnimation: global::Home.Droid.Resource.Animation.abc_fade_out,
        IsCacheableFragment = true)]
    [Register("DeleteDeviceView")]
    public class DeleteDeviceView : MvxFragment<DeleteDeviceViewModel>
    {
        #region UIComponents

        private Button deleteButton;
        private CircularProgressBar ringProgressBar;

        private View background;
        #endregion

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The base result is ignored. The view inflated below is the one that is returned.
            base.OnCreateView(inflater, container, savedInstanceState);

            //build view
            var view = this.BindingInflate(Resource.Layout.view_deleteDevice, null);

            BindComponents(view);

            this.TranslateUI((ViewGroup)view);

            InitBinding();

            return view;
        }

        #region InitComponents

        private void BindComponents(View view)
        {
            ringProgressBar = view.FindViewById<CircularProgressBar>(Resource.Id.progressbar);
            // The progress is set once to 1f and never bound, so it stays at that value while the
            // fragment lives.
            ringProgressBar.Progress = 1f;

            deleteButton = view.FindViewById<Button>(Resource.Id.btn_delete);
            background = view.FindViewById<View>(Resource.Id.background);
        }

        private void InitBinding()
        {
            var set = this.CreateBindingSet<DeleteDeviceView, DeleteDeviceViewModel>();

            // With no For target, MvvmCross binds the button's default Click event to
            // DeleteCommand.
            set.Bind(deleteButton).To(vm => vm.DeleteCommand);
            // Shown only in demo mode, tinted with DemoModeColor.
            set.Bind(background).For("Visible").To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(background).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            // The bindings only become active once Apply runs.
            set.Apply();
        }
        #endregion
    }
}
