/*
 * Android fragment for a fan's settings that shows and edits values held by FanViewModel.
 * OnCreateView inflates the layout and stores its widgets in fields. It then wires click handlers,
 * restores the selected tab, translates the texts, applies MvvmCross bindings and finally picks
 * the visible segment overlay. Each of these later steps reads the fields that InitLayout fills,
 * so that order must be kept. Plus and minus buttons change data-point values directly, and the
 * bound seek bars follow those values through their bindings. A tab group stores a segment id, and
 * UpdateOverlay turns ids 0, 1 and 2 into showing one of the cooking, night and hallway overlays.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Helper.Models.Localisation;
using Home.Core.Models;
using Home.Core.Models.DataPoints;
using Home.Core.ViewModels;
using Home.Core.ViewModels.Gam.Fan;
using Home.Droid.Controls;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using Home.Droid.ValueConverters;
using Home.Droid.Views.Interfaces;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Platform.Core;
using IMvxBindingContextOwner = MvvmCross.Binding.BindingContext.IMvxBindingContextOwner;
using M = Home.Droid.Resource.Id;

namespace Home.Droid.Views.Gam.Fan
{
    /// <summary>
    /// Presented into ContentFrame of the BlurOverlayViewModel host, with slide-in and slide-out
    /// animations on entry, exit and back navigation.
    /// </summary>
    [MvxFragmentPresentation(typeof (BlurOverlayViewModel), Resource.Id.ContentFrame, false, Resource.Animation.slide_from_right, Resource.Animation.slide_to_left, Resource.Animation.slide_from_right, Resource.Animation.slide_to_left)]
    [Register(nameof (FanView))]
    public class FanView : MvxFragment<FanViewModel>
    {
        /// <summary>
        /// Tab group whose RadioButton children carry their segment id as an integer Tag;
        /// SetSelectedSegmenState reads those tags.
        /// </summary>
        private RadioGroup _manualAutomaticTabs;
        private SeekBar _nightModeProgressBar;
        private SeekBar _hallwayModeProgressBar;
        private SeekBar _cookingModeProgressBar;
        private SeekBar _ambientModeProgressBar;
        /// <summary>
        /// Display-only bar, disabled in InitLayout; only its thumb tint and special progress
        /// bindings change it.
        /// </summary>
        private CustomSeekBar _ambientRadarProgressBar;

        private TextView _hintForGamText;
        private TextView _followUpTimeHintText;
        private TextView _followUpTimeText;

        private Switch _ambientOdourExtrSwitch;
        private ImageView _ambientOdourExtrFanRunningImage;
        private ImageView _ambientOdourExtrFanImage;

        private View _automaticModeIsActiveView;
        private View _manualModeSelectedView;

        /// <summary>
        /// Overlays for the segments; UpdateOverlay keeps one of them visible for segment ids 0 to
        /// 2.
        /// </summary>
        private View _nightModeOverlay;
        private View _hallwayModeOverlay;
        private View _cookingOverlay;

        private Button _followUpTimeButton;

        /// <summary>
        /// Plain views found without a type argument, used only for visibility and background
        /// bindings.
        /// </summary>
        private View _manualModeButtonsContainer;
        private View _ventFanIsActiveDemoModeContainer;
        private View _ambientdependentOdourExtractionView;

        /// <summary>
        /// Paired minus and plus buttons; AddListeners gives each a handler that steps one data
        /// point by one.
        /// </summary>
        private ImageButton _nightDecreasePercentImageButton;
        private ImageButton _nightIncreasePercentImageButton;
        private ImageButton _cookingDecreaseImageButton;
        private ImageButton _cookingIncreaseImageButton;
        private ImageButton _ambientModeDecreaseImageButton;
        private ImageButton _ambientModeIncreaseImageButton;
        private ImageButton _ambientSensitivityDecreaseImageButton;
        private ImageButton _ambientSensitivityIncreaseImageButton;

        private ImageView _demoModeVentPositionImageView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Passing null as the parent means the inflated view is not attached here; the
            // fragment framework attaches the returned view.
            var view = this.BindingInflate(Resource.Layout.view_fan, null);
            // Must run first, because every following call reads the widget fields it sets.
            InitLayout(view);

            AddListeners();
            // Runs before BindUi and SetSegmentOverlay so the stored tab is checked before the
            // overlay is chosen.
            SetSelectedSegmenState();
            this.TranslateUI((ViewGroup) view);
            BindUi();
            // Runs last, after the bindings are applied, so the overlay choice is made on the
            // finished view.
            SetSegmentOverlay();

            return view;
        }

        private void InitLayout(View view)
        {
            _hintForGamText = view.FindViewById<TextView>(M.HintForGamText);
            _manualAutomaticTabs = view.FindViewById<RadioGroup>(M.ManualAutomaticTabLayout);
            _nightDecreasePercentImageButton = view.FindViewById<ImageButton>(M.GamNightDecreasePercentImageButton);
            _nightIncreasePercentImageButton = view.FindViewById<ImageButton>(M.GamNightIncreasePercentImageButton);
            _nightModeProgressBar = view.FindViewById<SeekBar>(M.GamNightModeProgressBar);
            _ventFanIsActiveDemoModeContainer = view.FindViewById(M.VentilatorFanIsActiveDemoModeContainer);
            _ambientRadarProgressBar = view.FindViewById<CustomSeekBar>(M.GamAmbientRadarProgressBar);
            // Turned off so the user cannot drag it.
            _ambientRadarProgressBar.Enabled = false;
            _followUpTimeText = view.FindViewById<TextView>(M.GamFollowUpTimeRightTextView);
            _ambientOdourExtrSwitch = view.FindViewById<Switch>(M.AmbientOdourExtractionSwitch);
            _ambientOdourExtrFanRunningImage = view.FindViewById<ImageView>(M.GamAmbientOdourExtractionFanRunningImageView);
            _ambientOdourExtrFanImage = view.FindViewById<ImageView>(M.GamAmbientOdourExtractionFanImageView);
            _ambientdependentOdourExtractionView = view.FindViewById(M.AmbientDependentOdourExtractionView);
            _manualModeButtonsContainer = view.FindViewById(M.GamManualDemoModeButtonContainer);
            _hallwayModeOverlay = view.FindViewById(M.HallwayModeOverlayContainer);
            _automaticModeIsActiveView = view.FindViewById(M.VentilatorFanIsActiveAutonomousView);
            _nightModeOverlay = view.FindViewById(M.NightModeOverlayContainer);
            _cookingOverlay = view.FindViewById(M.CookingModeOverlayContainer);
            _cookingModeProgressBar = view.FindViewById<SeekBar>(M.GamCookingModeProgressBar);
            _cookingDecreaseImageButton = view.FindViewById<ImageButton>(M.GamCookingDecreaseImageButton);
            _cookingIncreaseImageButton = view.FindViewById<ImageButton>(M.GamCookingIncreaseImageButton);
            _followUpTimeButton = view.FindViewById<Button>(M.FollowUpTimeButton);
            _ambientModeDecreaseImageButton = view.FindViewById<ImageButton>(M.GamAmbientDecreaseImageButton);
            _followUpTimeHintText = view.FindViewById<TextView>(M.GamFollowUpTimeLeftTextView);
            _ambientModeIncreaseImageButton = view.FindViewById<ImageButton>(M.GamAmbientIncreaseImageButton);
            _ambientModeProgressBar = view.FindViewById<SeekBar>(M.GamAmbientModeProgressBar);
            _hallwayModeProgressBar = view.FindViewById<SeekBar>(M.GamHallwayModeProgressBar);
            _manualModeSelectedView = view.FindViewById(M.ManualModeSelectedView);
            _demoModeVentPositionImageView = view.FindViewById<ImageView>(M.GamVentilatorPositionDemoModeImageView);
            _ambientSensitivityDecreaseImageButton = view.FindViewById<ImageButton>(M.GamAmbientSensitivityDecreaseImageButton);
            _ambientSensitivityIncreaseImageButton = view.FindViewById<ImageButton>(M.GamAmbientSensitivityIncreaseImageButton);
        }

        private void BindUi()
        {
            // Bindings collected in this set take effect only when Apply is called at the end.
            var set = this.CreateBindingSet<FanView, FanViewModel>();

            // Hint text comes from the localisation table under a fixed key.
            set.Bind(_hintForGamText).To(vm => vm.Loca["hintForManualSettingForGAM"].Value);

            //Speedbar
            set.Bind(_nightModeProgressBar).For(v => v.Progress).To(vm => vm.DataPoints.FanSpeed);
            // Night, hallway and cooking bars all bind to FanSpeed, so a change from any button
            // moves all three; for example, FanSpeed 3 plus one press shows 4 on each bar.
            set.Bind(_hallwayModeProgressBar).For(v => v.Progress).To(vm => vm.DataPoints.FanSpeed);
            // The cooking bar shows FanSpeed, the value its plus and minus buttons change.
            set.Bind(_cookingModeProgressBar).For(v => v.Progress).To(vm => vm.DataPoints.FanSpeed);

            //Onclicks
            set.Bind(_followUpTimeButton).To(vm => vm.SelectTrailingDurationCommand);

            // Shows the follow-up time as text; the button above opens the selection command.
            set.Bind(_followUpTimeText).To(vm => vm.DataPoints.FanFollowUpTimeText.Value);
            // The switch, both fan images and the extraction view share one flag, so they show and
            // hide together.
            set.Bind(_ambientOdourExtrSwitch).To(vm => vm.DataPoints.IsOdourExtractionAmbientDependent);
            set.Bind(_ambientOdourExtrFanRunningImage).For("Visibility").To(vm => vm.DataPoints.IsOdourExtractionAmbientDependent);
            set.Bind(_ambientOdourExtrFanImage).For("Visibility").To(vm => vm.DataPoints.IsOdourExtractionAmbientDependent);
            set.Bind(_ambientdependentOdourExtractionView).For("Visibility").To(vm => vm.DataPoints.IsOdourExtractionAmbientDependent);
            // Threshold bar that the ambient mode plus and minus buttons step.
            set.Bind(_ambientModeProgressBar).For(v => v.Progress).To(vm => vm.DataPoints.OdourExtractionAmbientThreshold);

            //Custom things
            set.Bind(_ambientRadarProgressBar).For(SeekBarThumbTintColorTargetBinding.PropertyName).To(vm => vm.ThumbColor);
            // Radar bar properties use custom target binding names instead of standard widget
            // properties.
            set.Bind(_ambientRadarProgressBar).For(SeekBarSpecialProgressTargetBinding.PropertyName).To(vm => vm.AmbientLightSpecialProgress);

            //DemoMode
            set.Bind(_ventFanIsActiveDemoModeContainer).For("Visibility").To(vm => vm.AppState.IsDemoModeActive);
            // Demo-mode container takes its background from the view model's demo color.
            set.Bind(_ventFanIsActiveDemoModeContainer).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            set.Bind(_automaticModeIsActiveView).For("Visibility").To(vm => vm.DataPoints.IsFanExtractionSensorMove);

            //Visibility
            set.Bind(_demoModeVentPositionImageView).For(ImageTintColorTargetBinding.PropertyName).To(vm => vm.DataPoints.IsFanExtractionSensorMove).WithConversion(new BoolToColorConverter(), new BoolToColorConverter.Param(ViewModel.Colors.Grey3, ViewModel.Colors.White));
            // The tabs and follow-up hint appear only for the manual variant.
            set.Bind(_manualAutomaticTabs).For("Visibility").To(vm => vm.IsGAMVariantManual);
            set.Bind(_nightModeOverlay).For("Visibility").To(vm => vm.IsGAMVariantManual);
            set.Bind(_hallwayModeOverlay).For("Visibility").To(vm => vm.IsGAMVariantManual);
            set.Bind(_followUpTimeHintText).For("Visibility").To(vm => vm.IsGAMVariantManual);

            set.Apply();
        }

        private void SetSelectedSegmenState()
        {
            // Each child must be a RadioButton whose Tag holds an integer string; otherwise the
            // cast or Int32.Parse throws.
            for (var index = 0; index < _manualAutomaticTabs.ChildCount; index++)
            {
                var button = (RadioButton) _manualAutomaticTabs.GetChildAt(index);
                var selectedId = Int32.Parse(button.Tag.ToString());
                // The matching button is checked before its handler is subscribed, so restoring
                // the state does not write SelectedSegmentId or change overlays.
                if (selectedId == ViewModel.SelectedSegmentId)
                {
                    button.Checked = true;
                }
                // selectedId is declared inside the loop, so each handler captures its own tab's
                // id.
                button.CheckedChange += (sender, e) => {
                                            // A RadioGroup also raises CheckedChange on the button
                                            // being unchecked; only the newly checked one acts.
                                            // For example, checking the tab tagged 2 stores 2 and
                                            // shows the hallway overlay.
                                            if (e.IsChecked)
                                            {
                                                ViewModel.SelectedSegmentId = selectedId;
                                                UpdateOverlay(selectedId);
                                            }
                                        };
            }
        }

        private void SetSegmentOverlay()
        {
            // Outside the manual variant the tabs are hidden, so the stored SelectedSegmentId is
            // ignored and segment 0 is always shown.
            if (!ViewModel.IsGAMVariantManual)
            {
                UpdateOverlay(0);
                return;
            }
            // In the manual variant the stored segment id picks the overlay.
            UpdateOverlay(ViewModel.SelectedSegmentId);
        }

        private void UpdateOverlay(int selectedSegmentId)
        {
            // Ids other than 0, 1 and 2 match no case and leave all three overlays as they are.
            switch (selectedSegmentId)
            {
                case 0:
                    _cookingOverlay.Visibility = ViewStates.Visible;
                    _nightModeOverlay.Visibility = ViewStates.Gone;
                    _hallwayModeOverlay.Visibility = ViewStates.Gone;
                    break;
                case 1:
                    _cookingOverlay.Visibility = ViewStates.Gone;
                    _nightModeOverlay.Visibility = ViewStates.Visible;
                    _hallwayModeOverlay.Visibility = ViewStates.Gone;
                    break;
                case 2:
                    _cookingOverlay.Visibility = ViewStates.Gone;
                    _nightModeOverlay.Visibility = ViewStates.Gone;
                    _hallwayModeOverlay.Visibility = ViewStates.Visible;
                    break;
            }
        }

        private void AddListeners()
        {
            // Each OnCreateView inflates new widgets, so these handlers attach to fresh views
            // every time.
            _nightDecreasePercentImageButton.Click += DecreaseNightOnClick;
            _nightIncreasePercentImageButton.Click += IncreaseNightOnClick;
            _cookingDecreaseImageButton.Click += DecreaseCookingOnClick;
            _cookingIncreaseImageButton.Click += IncreaseCookingOnClick;
            _ambientSensitivityDecreaseImageButton.Click += DecreaseAmbientSensitivityOnClick;
            _ambientSensitivityIncreaseImageButton.Click += IncreaseAmbientSensitivityOnClick;
            _ambientModeDecreaseImageButton.Click += DecreaseAirConditionOnClick;
            _ambientModeIncreaseImageButton.Click += IncreaseAirConditionOnClick;
        }

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor, so this one has
        /// to exist.
        /// </summary>
        public FanView()
        {
        }

        private void DecreaseNightOnClick(object sender, EventArgs e)
        {
            // This view applies no lower or upper bound; any limit depends on the FanSpeed data
            // point.
            ViewModel.DataPoints.FanSpeed--;
        }

        private void IncreaseNightOnClick(object sender, EventArgs e)
        {
            ViewModel.DataPoints.FanSpeed++;
        }

        /// <summary>
        /// The cooking buttons step FanSpeed, the same value as the night buttons, shown on the
        /// cooking bar.
        /// </summary>
        private void DecreaseCookingOnClick(object sender, EventArgs e)
        {
            ViewModel.DataPoints.FanSpeed--;
        }

        private void IncreaseCookingOnClick(object sender, EventArgs e)
        {
            ViewModel.DataPoints.FanSpeed++;
        }

        private void DecreaseAmbientSensitivityOnClick(object sender, EventArgs e)
        {
            // Steps the sensor sensitivity data point by one per press, with no bound applied in
            // this view.
            ViewModel.DataPoints.FanSensorSensitivity--;
        }

        private void IncreaseAmbientSensitivityOnClick(object sender, EventArgs e)
        {
            ViewModel.DataPoints.FanSensorSensitivity++;
        }

        private void DecreaseAirConditionOnClick(object sender, EventArgs e)
        {
            // The ambient mode buttons step the odour extraction threshold that
            // _ambientModeProgressBar shows.
            ViewModel.DataPoints.OdourExtractionAmbientThreshold--;
        }

        private void IncreaseAirConditionOnClick(object sender, EventArgs e)
        {
            ViewModel.DataPoints.OdourExtractionAmbientThreshold++;
        }
    }
}
