/*
 * Presents a filter-exchange step whose single button closes the overlay instead of advancing. It
 * does this by binding the buttonOk view to DismissOverlayCommand rather than a next-screen
 * command. The view is built in OnCreateView, which inflates the layout, finds the overlay and
 * button, and runs MvxLocaExtension.TranslateUI. It then attaches the bindings, which also link
 * the demo-mode overlay to app state and the demo color.
 */
using Android.Views;
using Android.OS;
using Android.Runtime;
using Home.Core.ViewModels.Gam.Filter;

using MvvmCross.Droid.Support.V4;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Home.Droid.TargetBindings;
using MvvmCross.Droid.Views.Attributes;
using Home.Core.ViewModels;
using Home.Droid.Utils;

namespace Home.Droid.Views.Gam.Filter
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.nav_host_fragment, AddToBackStack=false, IsCacheableFragment = true, 
      EnterAnimation = Resource.Animation.l2r_heading_in,
      ExitAnimation = Resource.Animation.l2r_heading_out,
      PopEnterAnimation = Resource.Animation.l2r_heading_in,
      PopExitAnimation = Resource.Animation.l2r_heading_out

      )]
    [Register ("GamFilterExchange5View")]
    public class GamFilterExchange5View : MvxFragment<GamFilterExchange5ViewModel>
    {
      private global::Android.Views.View _demomodeOverlay;
      private global::Android.Widget.Button _beginButton;

      public override global::Android.Views.View OnCreateView (global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
	    {
			  base.OnCreateView(inflater, container, savedInstanceState);

			  var view = this.BindingInflate(Resource.Layout.GamFilterExchange5View, null);
			  
			  this.CreateBinding(view);
			  MvxLocaExtension.TranslateUI(this, (global::Android.Views.ViewGroup)view);
			  this.CreateUIBinding();

			  return view;
	    }

      private void CreateBinding(global::Android.Views.View view)
      {
          _demomodeOverlay = view.FindViewById(Resource.Id.demomodeOverlay);

			    // This layout's button id is buttonOk, unlike the forwardButton the earlier steps
			    // look up; a mismatched id would leave the field null.
			    _beginButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.buttonOk);
      }

      private void CreateUIBinding()
      {
          var bindingSet = this.CreateBindingSet<GamFilterExchange5View, GamFilterExchange5ViewModel>();

          bindingSet.Bind(this._beginButton).To(vm => vm.DismissOverlayCommand);

          //DemoMode
          bindingSet.Bind(this._demomodeOverlay).For(x => x.Visibility)
              .To(vm => vm.AppState.IsDemoModeActive);


          // Background goes through the custom target binding named by
          // MvxViewBackgroundTargetBinding.PropertyName, fed from the view model's demo color.
          bindingSet.Bind(this._demomodeOverlay).For(MvxViewBackgroundTargetBinding.PropertyName)
              .To(vm => vm.Colors.DemoModeColor);

          bindingSet.Apply();
      }
    }
}
