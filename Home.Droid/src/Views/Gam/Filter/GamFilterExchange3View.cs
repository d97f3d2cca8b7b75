/*
 * Shows one step of a filter-exchange sequence as a fragment in the nav_host_fragment container of
 * the BlurOverlayViewModel host. OnCreateView inflates the layout and stores two views in fields.
 * It then runs MvxLocaExtension.TranslateUI on the view tree and binds the forward button to
 * LoadNextScreen. The demo-mode overlay's visibility and background follow app state and the color
 * settings.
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
    /// <summary>
    /// AddToBackStack=false keeps this step off the back stack, and the same slide animation serves
    /// entering, leaving and popping.
    /// </summary>
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.nav_host_fragment, AddToBackStack=false, IsCacheableFragment = true, 
      EnterAnimation = Resource.Animation.l2r_heading_in,
      ExitAnimation = Resource.Animation.l2r_heading_out,
      PopEnterAnimation = Resource.Animation.l2r_heading_in,
      PopExitAnimation = Resource.Animation.l2r_heading_out

      )]
    [Register ("GamFilterExchange3View")]
    public class GamFilterExchange3View : MvxFragment<GamFilterExchange3ViewModel>
    {
      private global::Android.Views.View _demomodeOverlay;
      private global::Android.Widget.Button _beginButton;

      public override global::Android.Views.View OnCreateView (global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
	    {
			  base.OnCreateView(inflater, container, savedInstanceState);

			  var view = this.BindingInflate(Resource.Layout.GamFilterExchange3View, null);
			  
			  // Order matters: CreateUIBinding binds to the fields CreateBinding fills, so
			  // swapping them would bind null targets.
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
          var bindingSet = this.CreateBindingSet<GamFilterExchange3View, GamFilterExchange3ViewModel>();

          bindingSet.Bind(this._beginButton).To(vm => vm.LoadNextScreen);

          //DemoMode
					bindingSet.Bind(this._demomodeOverlay).For(x => x.Visibility)
						.To(vm => vm.AppState.IsDemoModeActive);


					bindingSet.Bind(this._demomodeOverlay).For(MvxViewBackgroundTargetBinding.PropertyName)
						.To(vm => vm.Colors.DemoModeColor);

					bindingSet.Apply();
				}
    }
}
