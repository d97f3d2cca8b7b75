/*
 * Shows the entry screen of the filter-exchange sequence, placed into nav_host_fragment above the
 * BlurOverlayViewModel host. OnCreateView inflates the layout and caches the startButton and
 * overlay views in fields. After MvxLocaExtension.TranslateUI, it binds the button to
 * LoadNextScreenCommand, which moves the sequence forward. The demo-mode overlay's visibility and
 * background are bound to app state and the demo color.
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
    /// IsCacheableFragment lets the presenter reuse an existing instance of this fragment, and the
    /// entry is not pushed onto the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.nav_host_fragment, AddToBackStack=false, IsCacheableFragment = true, 
      EnterAnimation = Resource.Animation.l2r_heading_in,
      ExitAnimation = Resource.Animation.l2r_heading_out,
      PopEnterAnimation = Resource.Animation.l2r_heading_in,
      PopExitAnimation = Resource.Animation.l2r_heading_out

      )]
    [Register ("StartFilterExchangeView")]
    public class StartFilterExchangeView : MvxFragment<StartFilterExchangeViewModel>
    {
      
      private global::Android.Views.View _demomodeOverlay;
      private global::Android.Widget.Button _beginButton;

      public override global::Android.Views.View OnCreateView (global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
	    {
			  base.OnCreateView(inflater, container, savedInstanceState);

			  var view = this.BindingInflate(Resource.Layout.StartFilterExchangeView, null);
			  
			  this.CreateBinding(view);
			  MvxLocaExtension.TranslateUI(this, (global::Android.Views.ViewGroup)view);
			  this.CreateUIBinding();

			  return view;
	    }

      private void CreateBinding(global::Android.Views.View view)
      {
        _demomodeOverlay = view.FindViewById(Resource.Id.demomodeOverlay);

			    // The start screen's button uses the startButton id, so the lookup depends on that
			    // id existing in StartFilterExchangeView.
			    _beginButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.startButton);
      }

      private void CreateUIBinding()
      {
        var bindingSet = this.CreateBindingSet<StartFilterExchangeView, StartFilterExchangeViewModel>();

        // The bound member here is LoadNextScreenCommand, a different name from the LoadNextScreen
        // used by the middle steps.
        bindingSet.Bind(this._beginButton).To(vm => vm.LoadNextScreenCommand);

        //DemoMode
        bindingSet.Bind(this._demomodeOverlay).For(x => x.Visibility)
            .To(vm => vm.AppState.IsDemoModeActive);


        bindingSet.Bind(this._demomodeOverlay).For(MvxViewBackgroundTargetBinding.PropertyName)
            .To(vm => vm.Colors.DemoModeColor);

          bindingSet.Apply();
      }
    }
}
