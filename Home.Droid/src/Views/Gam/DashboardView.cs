/*
 * Shows a dashboard for one configured device. OnCreate inflates the layout, caches every view,
 * wires a notification popup toggle, sets up the notification list and translates the UI. It then
 * binds the views to DashboardViewModel through one MvvmCross binding set. The order matters,
 * because each later step dereferences fields filled by InitViews. A blur observer is registered
 * on the dim view at the end of OnCreate and removed in Dispose with the token it returned. Back
 * presses go to the view model's close command, and the popup's open state lives only in a private
 * flag.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ComLib.DataPoint;
using Home.Core.ViewModels.Gam;
using Home.Droid.Presentation;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Plugins.Messenger;
using System;

namespace Home.Droid.Views.Gam
{
    /// <summary>
    /// Portrait-only, and SingleTop so that launching this activity while it is already on top
    /// reuses that instance instead of stacking another; the presentation attribute names the slide
    /// animations used for showing, finishing and the calling activity.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    [AnimatedActivityPresentation(
        ShowActivityAnimation = Resource.Animation.slide_in_left_activity_animation,
        FinishActivityAnimation = Resource.Animation.slide_out_left_activity_animation,
        CallingActivityAnimation = Resource.Animation.slide_animation_move_up
        )]
    public class DashboardView : MvxAppCompatActivity<DashboardViewModel>
    {
        private View _notificationPopup;
        private View _popupDimview;
        private View _fanGroup;
        private View _lightGroup;
        /// <summary>
        /// Filled through the out parameter of AddBlurViewEventObserver in OnCreate and handed back
        /// in Dispose to unsubscribe.
        /// </summary>
        private MvxSubscriptionToken _blurSubscriptionToken;
        private View _notificationsGroup;
        private View _contentGroup;
        private ImageButton _backButton;
        private ImageView _configuredDeviceImageView;
        private ImageView _notificationsExpandedImageView;
        private ImageView _notificationsCollapsedImageView;
        private ImageView _fanIconImageView;
        private ImageView _fanIndicatorImageView;
        private ImageView _lightIconImageView;
        private ImageView _lightIndicatorImageView;
        private ImageView _fwIndicatorImageView;
        private View _dividerView;
        private Button _notificationsButton;
        private Button _filterButton;
        private Button _updateButton;
        private Button _infoButton;
        private Button _fanTransitionButton;
        private Button _lightTransitionButton;
        private TextView _topTextView;
        private TextView _limitedNotificationsCountTextView;
        private TextView _fwUpdateAvailableTextView;
        private TextView _filterUsagePercentageTextView;
        private TextView _firmwareVersionTextView;
        private TextView _odourExtractionModeTextView;
        private TextView _orientationLightModeTextView;
        private MvxRecyclerView _notificationRecyclerView;
        private View _demoModeGroup;
        /// <summary>
        /// Starts false, so the first toggle shows the popup; the toggle sets all affected
        /// visibilities explicitly, so the layout's initial visibility does not decide the first
        /// result.
        /// </summary>
        private bool _isNotificationPopupVisible;

        protected override void OnCreate(Bundle bundle)
        {
            // Runs before anything else because SetupRecyclerView and SetupBindings use
            // BindingContext and ViewModel, which the base activity prepares.
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.View_Gam_Dashboard);

            // Must follow SetContentView, since FindViewById searches the inflated layout, and
            // must precede the other steps, which use the cached fields.
            InitViews();

            SetupTouchEvents();

            SetupRecyclerView();

            // The root content frame holds the layout inflated above, so passing it hands
            // TranslateUI the whole dashboard.
            ViewGroup parent = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            this.TranslateUI(parent);

            SetupBindings();

            // Last step, so the dim view is already cached when the observer is attached.
            this.AddBlurViewEventObserver(_popupDimview, out _blurSubscriptionToken);
        }

        public override void OnBackPressed()
        {
            // Base is not called, so back never finishes the activity by itself; closing is left
            // to the command, and nothing happens if ViewModel or the command is null.
            ViewModel?.CloseOverlayCommand?.ExecuteAsync();
        }

        /// <summary>
        /// Assigns every view field; only the subscription token and the popup flag are set
        /// elsewhere. Some fields come from differently named ids, for example the fan transition
        /// button from manualTransitionButton and the content group from viewGroup.
        /// </summary>
        private void InitViews()
        {
            _topTextView = FindViewById<TextView>(Resource.Id.welcomeTV);
            _notificationPopup = FindViewById(Resource.Id.notificationPopUp);
            _popupDimview = FindViewById(Resource.Id.popUpDimView);
            _notificationsGroup = FindViewById(Resource.Id.notificationsGroup);
            _contentGroup = FindViewById(Resource.Id.viewGroup);
            _backButton = FindViewById<ImageButton>(Resource.Id.newDashboardBackButton);
            _limitedNotificationsCountTextView = FindViewById<TextView>(Resource.Id.limitedNotificationsCountTextView);
            _configuredDeviceImageView = FindViewById<ImageView>(Resource.Id.configuredDeviceImageView);
            _notificationsExpandedImageView = FindViewById<ImageView>(Resource.Id.notificationsExpandedImageView);
            _notificationsCollapsedImageView = FindViewById<ImageView>(Resource.Id.notificationsCollapsedImageView);
            _fwIndicatorImageView = FindViewById<ImageView>(Resource.Id.fwIndicatorImageView);
            _dividerView = FindViewById<View>(Resource.Id.divider1);
            _notificationsButton = FindViewById<Button>(Resource.Id.notificationsButton);
            _filterButton = FindViewById<Button>(Resource.Id.filterButton);
            _updateButton = FindViewById<Button>(Resource.Id.updateButton);
            _infoButton = FindViewById<Button>(Resource.Id.infoButton);
            _fanGroup = FindViewById(Resource.Id.fanGroup);
            _fanIconImageView = FindViewById<ImageView>(Resource.Id.fanIconImageView);
            _fanIndicatorImageView = FindViewById<ImageView>(Resource.Id.fanIndicatorImageView);
            _fanTransitionButton = FindViewById<Button>(Resource.Id.manualTransitionButton);
            _lightGroup = FindViewById(Resource.Id.lightGroup);
            _lightIconImageView = FindViewById<ImageView>(Resource.Id.lightIconImageView);
            _lightIndicatorImageView = FindViewById<ImageView>(Resource.Id.lightIndicatorImageView);
            _lightTransitionButton = FindViewById<Button>(Resource.Id.lightTransitionButton);
            _filterUsagePercentageTextView = FindViewById<TextView>(Resource.Id.filterUsagePercentageTextView);
            _firmwareVersionTextView = FindViewById<TextView>(Resource.Id.firmwareVersionTextView);
            _fwUpdateAvailableTextView = FindViewById<TextView>(Resource.Id.fwUpdateAvailableTextView);
            _odourExtractionModeTextView = FindViewById<TextView>(Resource.Id.odourExtractionModeTextView);
            _orientationLightModeTextView = FindViewById<TextView>(Resource.Id.orientationLightModeTextView);
            _notificationRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.notificationRecyclerView);
            _demoModeGroup = FindViewById(Resource.Id.demoOverlayGroup);
        }

        /// <summary>
        /// Must run before SetupBindings so the adapter and template selector exist when
        /// ItemsSource is bound; the adapter receives this activity's binding context so each cell
        /// can bind to its notification item.
        /// </summary>
        private void SetupRecyclerView()
        {
            _notificationRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            var adapter = new DashboardNotificationCellAdapter((IMvxAndroidBindingContext)BindingContext);
            _notificationRecyclerView.Adapter = adapter;
            _notificationRecyclerView.ItemTemplateSelector = new DashboardNotificationRecyclerViewTemplateSelector();
        }

        private void SetupBindings()
        {
            // Bindings declared on this set have no effect until Apply at the end of the method.
            var bindingSet = this.CreateBindingSet<DashboardView, DashboardViewModel>();

            bindingSet.Bind(_topTextView).To(vm => vm.DeviceInfo.UserSetName);
            bindingSet.Bind(_notificationsGroup).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => (object) vm.NotificationsAvailable);
            bindingSet.Bind(_limitedNotificationsCountTextView).To(vm => vm.NotificationCount);
            bindingSet.Bind(_backButton).For(TargetBindings.MvxClickTargetBinding.PropertyName).To(vm => vm.CloseOverlayCommand);
            // The null passed to WithConversion is the converter parameter.
            bindingSet.Bind(_configuredDeviceImageView).For("ImagePath").To(vm => vm.DeviceInfo.ImageName).WithConversion<TargetBindings.ImagePathTargetConvertor>(null);
            bindingSet.Bind(_dividerView).For(nameof(View.Background)).To(vm => vm.DeviceInfo.Color).WithConversion<TargetBindings.ColorToDrawableTargetConvertor>();
            bindingSet.Bind(_filterButton).To(vm => vm.ShowFilterScreenCommand);
            bindingSet.Bind(_filterUsagePercentageTextView).To(vm => vm.DataPoints.FilterUsageString);
            bindingSet.Bind(_updateButton).To(vm => vm.ShowUpdateScreenCommand);
            bindingSet.Bind(_firmwareVersionTextView).To(vm => vm.FirmwareVersionString);
            // The update notice and the indicator image below are driven by the same flag, the
            // indicator through NegateValueConverter.
            bindingSet.Bind(_fwUpdateAvailableTextView).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.IsFWUpdateAvailable);
            bindingSet.Bind(_fwIndicatorImageView).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.IsFWUpdateAvailable).WithConversion<Core.ValueConvertors.NegateValueConverter>();
            bindingSet.Bind(_infoButton).To(vm => vm.ShowInfoScreenCommand);
            // Targets the custom "DrawableName" property; the converter turns the fan's on/off
            // flag into an icon name, and the indicator below follows the raw flag.
            bindingSet.Bind(_fanIconImageView).For("DrawableName").To(vm => vm.DataPoints.IsFanOn).WithConversion<TargetBindings.BoolToOnOffFanIconImageNameConvertor>(null);
            bindingSet.Bind(_fanIndicatorImageView).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.DataPoints.IsFanOn);
            bindingSet.Bind(_fanTransitionButton).To(vm => vm.ShowFanScreenCommand);
            // Visibility here comes from the device's data-point definition list, with
            // DpId.OdourExtractionMode as converter parameter; the fan group below uses the same
            // source and parameter.
            bindingSet.Bind(_fanTransitionButton).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.DeviceDataPointDefinitionList).WithConversion<TargetBindings.DpIdToConfiguredDeviceIconImagePathTargetConvertor>(DpId.OdourExtractionMode);
            bindingSet.Bind(_fanGroup).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.DeviceDataPointDefinitionList).WithConversion<TargetBindings.DpIdToConfiguredDeviceIconImagePathTargetConvertor>(DpId.OdourExtractionMode);
            bindingSet.Bind(_odourExtractionModeTextView).To(vm => vm.DataPoints.OdourExtractionModeLocaString.Value);
            bindingSet.Bind(_lightIconImageView).For("DrawableName").To(vm => vm.DataPoints.IsOrientationLightOn).WithConversion<TargetBindings.BoolToOnOffLightIconImageNameConvertor>(null);
            bindingSet.Bind(_lightIndicatorImageView).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.DataPoints.IsOrientationLightOn);
            bindingSet.Bind(_lightTransitionButton).To(vm => vm.ShowLightScreenCommand);
            // Same pattern as the fan button, but with DpId.OrientationLightMode as parameter.
            bindingSet.Bind(_lightTransitionButton).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.DeviceDataPointDefinitionList).WithConversion<TargetBindings.DpIdToConfiguredDeviceIconImagePathTargetConvertor>(DpId.OrientationLightMode);
            bindingSet.Bind(_orientationLightModeTextView).To(vm => vm.DataPoints.OrientationLightModeLocaString.Value);
            // The demo overlay appears only while the app state reports demo mode, tinted with the
            // view model's demo colour on the next line.
            bindingSet.Bind(_demoModeGroup).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.AppState.IsDemoModeActive);
            bindingSet.Bind(_demoModeGroup).For(TargetBindings.MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            bindingSet.Bind(_odourExtractionModeTextView).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.IsGAMVariantManual);
            // This button's visibility is also bound above to the definition list, so two bindings
            // target the same property.
            bindingSet.Bind(_lightTransitionButton).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.IsGAMVariantManual);
            bindingSet.Bind(_lightGroup).For(TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.IsGAMVariantManual);
            // The list content comes from NotificationItems and is rendered by the adapter and
            // template selector set in SetupRecyclerView.
            bindingSet.Bind(_notificationRecyclerView).For(v => v.ItemsSource).To(vm => vm.NotificationItems);

            bindingSet.Apply();
        }

        private void SetupTouchEvents()
        {
            // Forced visible in code whatever the layout specifies, since the button is bound to
            // CloseOverlayCommand.
            _backButton.Visibility = ViewStates.Visible;

            // The button and the popup share one handler, so tapping the open popup itself closes
            // it again.
            _notificationsButton.Click += ToggleNotificationPopup;
            _notificationPopup.Click += ToggleNotificationPopup;
        }

        /// <summary>
        /// Flips the flag, then derives four visibilities from it. Going from false to true: popup
        /// Visible, content group Visible, expanded icon Visible, collapsed icon Gone; the next
        /// call reverses all four. The content group is shown and hidden together with the popup.
        /// </summary>
        private void ToggleNotificationPopup(object sender, EventArgs e)
        {
            _isNotificationPopupVisible = !_isNotificationPopupVisible;

            _notificationPopup.Visibility = _isNotificationPopupVisible ? ViewStates.Visible : ViewStates.Gone;
            _contentGroup.Visibility = _isNotificationPopupVisible ? ViewStates.Visible : ViewStates.Gone;
            _notificationsExpandedImageView.Visibility = _isNotificationPopupVisible ? ViewStates.Visible : ViewStates.Gone;
            _notificationsCollapsedImageView.Visibility = _isNotificationPopupVisible ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Unsubscribes only on explicit disposal (disposing true), where the stored token is still
        /// meaningful, then lets the base activity release its own resources.
        /// </summary>
        override protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.RemoveBlurViewEventObserver(_blurSubscriptionToken);
            }

            base.Dispose(disposing);
        }
    }
}
