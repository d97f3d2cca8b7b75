/*
 * Hosts the next filter-exchange step as a cacheable fragment over the BlurOverlayViewModel host,
 * not added to the back stack. Creating the view inflates the layout and looks up the overlay and
 * forward button. It applies MvxLocaExtension.TranslateUI, then binds the button to
 * LoadNextScreen. The overlay's visibility is bound to AppState.IsDemoModeActive and its
 * background to Colors.DemoModeColor.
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
    [Register ("GamFilterExchange4View")]
    public class GamFilterExchange4View : MvxFragment<GamFilterExchange4ViewModel>
    {
      private global::Android.Views.View _demomodeOverlay;
      private global::Android.Widget.Button _beginButton;

      public override global::Android.Views.View OnCreateView (global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
	    {
			  base.OnCreateView(inflater, container, savedInstanceState);

			  // A null parent means the inflated tree is not attached here; the fragment manager
			  // places the returned view into the container.
			  var view = this.BindingInflate(Resource.Layout.GamFilterExchange4View, null);
			  
			  this.CreateBinding(view);
			  MvxLocaExtension.TranslateUI(this, (global::Android.Views.ViewGroup)view);
			  this.CreateUIBinding();

			  return view;
	    }

      private void CreateBinding(global::Android.Views.View view)
      {
          _demomodeOverlay = view.FindViewById(Resource.Id.demomodeOverlay);

			    _beginButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.forwardButton);
      }

      private void CreateUIBinding()
      {
          var bindingSet = this.CreateBindingSet<GamFilterExchange4View, GamFilterExchange4ViewModel>();

          bindingSet.Bind(this._beginButton).To(vm => vm.LoadNextScreen);

          //DemoMode
          bindingSet.Bind(this._demomodeOverlay).For(x => x.Visibility)
              .To(vm => vm.AppState.IsDemoModeActive);


          bindingSet.Bind(this._demomodeOverlay).For(MvxViewBackgroundTargetBinding.PropertyName)
              .To(vm => vm.Colors.DemoModeColor);

          // Nothing declared in the set takes effect until Apply runs, so every Bind call must
          // come before it.
          bindingSet.Apply();
      }
    }
}
