/*
 * Shows the app menu as a translucent overlay activity bound to MenuViewModel. OnCreate inflates
 * the layout, translates texts under the content root, looks up the views and applies the
 * bindings. The blurred backdrop is shown on resume and hidden on pause, so it lasts only while
 * the menu is in the foreground. Buttons forward clicks to view-model commands for demo mode,
 * information, language and database deletion. Both the header close view and the close button run
 * CloseOverlayCommand.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels.Menu;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace Home.Droid.Views.Menu
{
	[AnimatedActivityPresentation(FinishActivityAnimation = Resource.Animation.overlay_fade_out,
		ShowActivityAnimation = Resource.Animation.overlay_fade_in,
		CallingActivityAnimation = Resource.Animation.overlay_stay_on_display)]
	[Activity(LaunchMode = LaunchMode.SingleTop, Theme = "@style/Theme.Transparent")]
	public class MenuView : MvxAppCompatActivity<MenuViewModel>
	{
		private TextView _appVersionTextView;
		private Button _activateDemoModeButton;
		private Button _disableDemoModeButton;
	
		private Button _informationDialogButton;
		private Button _changeLanguageButton;
		private Button _deleteDatabaseButton;
		private AppCompatImageButton _closeButton;

		private View _closeViewOverlay;
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Portrait is locked in code only below API 26, not in the Activity attribute. On 26
			// and later, this transparent-themed activity keeps whatever orientation it is given.
			if ((int) Build.VERSION.SdkInt < 26)
				RequestedOrientation = ScreenOrientation.Portrait;
			
			SetContentView(Resource.Layout.activity_menu);

			var rootView = FindViewById<ViewGroup>(Android.Resource.Id.Content);
			this.TranslateUI(rootView);
			
			InitView();
			
			CreateBindings();
		}

		/// <summary>
		/// Pairs with OnPause, so each resume that shows the blur is matched by a hide when the
		/// menu leaves the foreground.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			this.ShowBlurBackground();
		}

		protected override void OnPause()
		{
			base.OnPause();
			this.HideBlurBackground();
		}
		

		#region setup

		private void InitView()
		{
			_appVersionTextView = FindViewById<TextView>(Resource.Id.txtAppVersion);
			_deleteDatabaseButton = FindViewById<Button>(Resource.Id.deleteDataButton);
			_activateDemoModeButton = FindViewById<Button>(Resource.Id.btnActivateDemoMode);
			_disableDemoModeButton = FindViewById<Button>(Resource.Id.btnDisableDemoMode);
			_informationDialogButton = FindViewById<Button>(Resource.Id.btnInformationDialog);
			_changeLanguageButton = FindViewById<Button>(Resource.Id.btnLanguage);
			_closeButton = FindViewById<AppCompatImageButton>(Resource.Id.btnClose);
			_closeViewOverlay = FindViewById<View>(Resource.Id.includeHeader_closeView);
		}

		/// <summary>
		/// No binding takes effect until Apply runs, and every view field must already be set by
		/// InitView.
		/// </summary>
		private void CreateBindings()
		{
			var bindingSet = this.CreateBindingSet<MenuView, MenuViewModel>();
			bindingSet.Bind(_appVersionTextView).To(x => x.AppVersionString);
			// No target property is named here, so MvvmCross uses the button's default binding
			// target for the delete-toggle command.
			bindingSet.Bind(_deleteDatabaseButton)
				.To(vm => vm.ToggleDeleteButtonCommand);
			bindingSet.Bind(_activateDemoModeButton).For(v => v.BindClick())
				.To(vm => vm.ActivateDemoModeCommand);
			// Both demo buttons depend on IsDemoModeActive; the activate button is hidden while it is set.
			bindingSet.Bind(_activateDemoModeButton).For("Hidden")
				.To(vm => vm.AppState.IsDemoModeActive);

			bindingSet.Bind(_disableDemoModeButton).For(v => v.BindClick())
				.To(vm => vm.DeactivateDemoModeCommand);
			// The disable button's visibility follows the same flag that hides the activate
			// button.
			bindingSet.Bind(_disableDemoModeButton).For(v => v.Visibility)
				.To(vm => vm.AppState.IsDemoModeActive);
			bindingSet.Bind(_informationDialogButton).For(v => v.BindClick())
				.To(vm => vm.ShowGeneralInformationsCommand);
			bindingSet.Bind(_changeLanguageButton).For(v => v.BindClick())
				.To(vm => vm.ChangeLanguageCommand);
			bindingSet.Bind(_closeViewOverlay).For(v => v.BindClick())
				.To(vm => vm.CloseOverlayCommand);
			
			bindingSet.Bind(_closeButton).For(v => v.BindClick()).To(vm => vm.CloseOverlayCommand);

			bindingSet.Apply();
		}
		#endregion
	}
}
