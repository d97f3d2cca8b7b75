/*
 * Builds the light behaviour settings screen as a fragment over a LightViewModel, presented inside
 * the blur overlay host. OnCreateView runs the setup in order: it inflates the layout with binding
 * support, caches the controls, wires the radio group and the plus/minus buttons, translates the
 * texts, applies the MvvmCross bindings and finally shows the panel for the stored segment. The
 * chosen segment lives in ViewModel.SelectedSegmentId and picks which of three panels UpdateView
 * shows. The plus/minus buttons change DataPoints values directly and leave it to the bindings to
 * show those values on the sliders.
 */
using System;

using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Home.Core.ViewModels;
using Home.Core.ViewModels.Gam.Light;
using Home.Droid.Controls;
using Home.Droid.ValueConverters;
using Home.Droid.Utils;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;

namespace Home.Droid.Views.Gam.Light
{
    /// <summary>
    /// Hosts the fragment in content_frame of the BlurOverlayViewModel activity without adding it
    /// to the back stack, sliding up on enter and pop-enter and sliding down on exit and pop-exit.
    /// </summary>
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.content_frame, false, Resource.Animation.fragment_modal_slide_up, Resource.Animation.fragment_modal_slide_down, Resource.Animation.fragment_modal_slide_up, Resource.Animation.fragment_modal_slide_down)]
	[Register("LightView")]
	public class LightView : MvxFragment<LightViewModel>
	{
        /// <summary>
        /// The control fields stay null until LoadControls runs inside OnCreateView, so every
        /// method that uses them must run after it.
        /// </summary>
        private RadioGroup _radioGroup;
        private SeekBar _seekBarTime;
        private SeekBar _seekBarSensor;
        private SeekBar _seekBarDistance;
        private SeekBar _seekBarThreshold;
        private CustomSeekBar _customSeekBarLightIntensity;
        private TextView _txtLabel;
        private TextView _txtCurrentTime;
        private Switch _switchActive;
        private ImageView _imgToggleOn;
        private ImageView _imgToggleOff;
        private View _viewToggleOn;
        private View _viewTogglyOff;
        private View _viewTop;
        private View _viewBottom;
        private View _viewOverlayContainer;
        private Button _btnItensityAuto;
        private View _rootView;
        private View _deacivatedView;
        private View _topContainerInactiveView;
        private ImageButton _oriontationLightTimeMinus;
        private ImageButton _oriontationLightTimePlus;
        private ImageButton _oriontationLightSensorMinus;
        private ImageButton _oriontationLightSensorPlus;
        private ImageButton _oriontationLightDistanceMinus;
        private ImageButton _oriontationLightDistancePlus;
        private ImageButton _oriontationLightThresholdMinus;
        private ImageButton _oriontationLightThresholdPlus;
        private ImageView _imgHelp;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded and the view from BindingInflate is returned instead,
            // so the bindings made later attach to this fragment's binding context.
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.light, null);
            LoadControls(view);
            AddEventHandlers();
            // Translation runs before SetBindings, so any text a binding sets, such as the label,
            // is written after the translated text.
            this.TranslateUI((ViewGroup)view);
            SetBindings();
            // Needed because the segment that AddEventHandlers pre-checks raises no CheckedChange,
            // so nothing else shows its panel on first display.
            UpdateView(ViewModel.SelectedSegmentId);
            return view;
        }

        private void LoadControls(View view)
        {
            _txtLabel = view.FindViewById<TextView>(Resource.Id.txtLabel);
            _radioGroup = view.FindViewById<RadioGroup>(Resource.Id.radioGroup);
            _oriontationLightTimeMinus = view.FindViewById<ImageButton>(Resource.Id.btn_time_minus);
            _oriontationLightTimePlus = view.FindViewById<ImageButton>(Resource.Id.btn_time_plus);
            _seekBarTime = view.FindViewById<SeekBar>(Resource.Id.seekBarTime);
            _oriontationLightSensorMinus = view.FindViewById<ImageButton>(Resource.Id.btn_sensor_minus);
            _oriontationLightSensorPlus = view.FindViewById<ImageButton>(Resource.Id.btn_sensor_plus);
            _seekBarSensor = view.FindViewById<SeekBar>(Resource.Id.seekBarSensor);
            _oriontationLightDistanceMinus = view.FindViewById<ImageButton>(Resource.Id.btn_distance_minus);
            _oriontationLightDistancePlus = view.FindViewById<ImageButton>(Resource.Id.btn_distance_plus);
            _seekBarDistance = view.FindViewById<SeekBar>(Resource.Id.seekBarDistance);
            _deacivatedView = view.FindViewById(Resource.Id.deactivatedView);
            _viewOverlayContainer = view.FindViewById(Resource.Id.viewOverlayContainer);
            _imgHelp = view.FindViewById<ImageView>(Resource.Id.imgInfo);
            _btnItensityAuto = view.FindViewById<Button>(Resource.Id.btnSelectAuto);
            _oriontationLightThresholdMinus = view.FindViewById<ImageButton>(Resource.Id.btn_ambientThreshold_minus);
            _oriontationLightThresholdPlus = view.FindViewById<ImageButton>(Resource.Id.btn_ambientThreshold_plus);
            _seekBarThreshold = view.FindViewById<SeekBar>(Resource.Id.seekBarAmbientTheshol);
            _customSeekBarLightIntensity = view.FindViewById<CustomSeekBar>(Resource.Id.customSeekBarLightIntensity);
            // The intensity bar only displays values; its progress and thumb colour come from the
            // bindings in SetBindings, not from touch.
            _customSeekBarLightIntensity.Enabled = false;
            _txtCurrentTime = view.FindViewById<TextView>(Resource.Id.txtTimeValue);
            _topContainerInactiveView = view.FindViewById(Resource.Id.topContainerInactive);
            _switchActive = view.FindViewById<Switch>(Resource.Id.switchActive);
            _imgToggleOn = view.FindViewById<ImageView>(Resource.Id.imgToggleOn);
            _imgToggleOff = view.FindViewById<ImageView>(Resource.Id.imgToggleOff);
            _viewToggleOn = view.FindViewById(Resource.Id.viewToggleOn);
            _viewTogglyOff = view.FindViewById(Resource.Id.viewToggleOff);
            _viewTop = view.FindViewById(Resource.Id.viewTop);
            _viewBottom = view.FindViewById(Resource.Id.viewBottom);
            _rootView = view.FindViewById(Resource.Id.root_layout);
        }

        private void SetBindings()
        {
            // Nothing set on this set takes effect until Apply runs at the end of the method.
            var set = this.CreateBindingSet<LightView, LightViewModel>();

            set.Bind(_txtLabel).To(vm => vm.Loca["Light_Behavior"].Value);

            #region SeekBarIntensity

            set.Bind(_seekBarTime).For(slider => slider.Progress).To(vm => vm.DataPoints.OrientationLightIntensity);

            #endregion SeekBarIntensity

            #region SeekBarAmbientLightSensitivity

            set.Bind(_seekBarSensor).For(slider => slider.Progress).To(vm => vm.DataPoints.OrientationLightIntensity);
            set.Bind(_seekBarDistance).For(slider => slider.Progress).To(vm => vm.DataPoints.OrientationLightSensorDistance);

            #endregion SeekBarAmbientLightSensitivity

            #region BtnAutoCommand

            // The auto button runs SelectAfterglowPeriodCommand and is hidden while
            // IsOrientationLightSensitive is true.
            set.Bind(_btnItensityAuto).For("Click").To(vm => vm.SelectAfterglowPeriodCommand);
            set.Bind(_btnItensityAuto).For("Hidden").To(vm => vm.DataPoints.IsOrientationLightSensitive);

            #endregion BtnAutoCommand

            set.Bind(_txtCurrentTime).To(vm => vm.DataPoints.OrientationLightFollowUpTimeText.Value);

            // One flag drives the switch and the toggle images: the on image and on view are
            // visible when it is true, and the off image is hidden when it is true, so only one of
            // the two images shows at a time.
            set.Bind(_switchActive).To(vm => vm.DataPoints.IsOrientationLightSensitive);
            set.Bind(_imgToggleOn).For("Visible").To(vm => vm.DataPoints.IsOrientationLightSensitive);
            set.Bind(_imgToggleOff).For("Hidden").To(vm => vm.DataPoints.IsOrientationLightSensitive);

            set.Bind(_viewToggleOn).For("Visible").To(vm => vm.DataPoints.IsOrientationLightSensitive);

            // The deactivated view and the inactive top container are both shown when
            // IsOrientationLightSensitive is true.
            set.Bind(_deacivatedView).For("Visible").To(vm => vm.DataPoints.IsOrientationLightSensitive);
            set.Bind(_topContainerInactiveView).For("Visible").To(vm => vm.DataPoints.IsOrientationLightSensitive);

            #region Threshold
            
            set.Bind(_seekBarThreshold).For(slider => slider.Progress).To(vm => vm.DataPoints.OrientationLightAmbientThreshold);

            #endregion Threshold

            // Custom target bindings feed the disabled intensity bar its special progress value
            // and its thumb tint.
            set.Bind(_customSeekBarLightIntensity).For(Home.Droid.TargetBindings.SeekBarSpecialProgressTargetBinding.PropertyName).To(vm => vm.AmbientLightSpecialProgress);
            set.Bind(_customSeekBarLightIntensity).For(Home.Droid.TargetBindings.SeekBarThumbTintColorTargetBinding.PropertyName).To(vm => vm.ThumbColor);

            // The root layout is visible only while demo mode is active, and its background takes
            // the demo mode colour.
            set.Bind(_rootView).For("Visible").To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_rootView).For(Home.Droid.TargetBindings.MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            set.Bind(_viewOverlayContainer).For("Visible").To(vm => vm.DataPoints.IsOrientationLightSensorMove);
            // The converter parameter takes the two colours from the view model at binding time,
            // and the help icon tint switches between them as IsOrientationLightSensorMove
            // changes.
            var param = new BoolToColorConverter.Param(ViewModel.Colors.Grey3, ViewModel.Colors.White);
            set.Bind(_imgHelp).For(Home.Droid.TargetBindings.ImageTintColorTargetBinding.PropertyName).To(vm => vm.DataPoints.IsOrientationLightSensorMove).WithConversion("BoolToColor", param);

            set.Apply();
        }

        private void AddEventHandlers()
        {
            #region RadioButtons

            // Every child of the radio group is cast to RadioButton, and its Tag must hold integer
            // text, such as "2" for position 2, or the cast or the parse throws.
            for (int i = 0; i < _radioGroup.ChildCount; i++)
            {
                var seg = (RadioButton)_radioGroup.GetChildAt(i);
                int position = Java.Lang.Integer.ValueOf(seg.Tag.ToString()).IntValue();
                // The stored segment is checked before the handler is attached, so this check
                // raises no event and does not call UpdateView.
                if (position == ViewModel.SelectedSegmentId)
                {
                    seg.Checked = true;
                }
                // position is declared inside the loop, so each lambda keeps its own value rather
                // than the last one.
                seg.CheckedChange += (sender, e) =>
                 {
                     // The group raises CheckedChange for the button being cleared as well, so
                     // only the newly checked button updates the segment and the panel.
                     if (e.IsChecked)
                     {
                         ViewModel.SelectedSegmentId = position;
                         UpdateView(position);
                     }
                 };
            }

            #endregion RadioButtons

            #region Plus and Minus buttons

            // Each click steps the DataPoints property by one and leaves it to the Progress
            // bindings to move the matching slider, for example from 40 to 39 on a minus click.
            _oriontationLightTimeMinus.Click += (s, e) => ViewModel.DataPoints.OrientationLightIntensity--;
            _oriontationLightTimePlus.Click += (s, e) => ViewModel.DataPoints.OrientationLightIntensity++;
            _oriontationLightSensorMinus.Click += (s, e) => ViewModel.DataPoints.OrientationLightIntensity--;
            _oriontationLightSensorPlus.Click += (s, e) => ViewModel.DataPoints.OrientationLightIntensity++;
            _oriontationLightDistanceMinus.Click += (s, e) => ViewModel.DataPoints.OrientationLightSensorDistance--;
            _oriontationLightDistancePlus.Click += (s, e) => ViewModel.DataPoints.OrientationLightSensorDistance++;
            _oriontationLightThresholdMinus.Click += (s, e) => ViewModel.DataPoints.OrientationLightAmbientThreshold--;
            _oriontationLightThresholdPlus.Click += (s, e) => ViewModel.DataPoints.OrientationLightAmbientThreshold++;

            #endregion Plus and Minus buttons
        }

        /// <summary>
        /// Shows exactly one of three panels for positions 0, 1 and 2: position 0 shows the
        /// toggle-off view, 1 the top view and 2 the bottom view, and the other two are set to Gone
        /// so they take no layout space.
        /// </summary>
        private void UpdateView(int position)
        {
            switch (position)
            {
                // Any position outside 0 to 2 matches no case and leaves every panel's visibility
                // as it was.
                case 0:
                    _viewTogglyOff.Visibility = ViewStates.Visible;
                    _viewTop.Visibility = ViewStates.Gone;
                    _viewBottom.Visibility = ViewStates.Gone;
                    break;
                case 1:
                    _viewTogglyOff.Visibility = ViewStates.Gone;
                    _viewTop.Visibility = ViewStates.Visible;
                    _viewBottom.Visibility = ViewStates.Gone;
                    break;
                case 2:
                    _viewTogglyOff.Visibility = ViewStates.Gone;
                    _viewTop.Visibility = ViewStates.Gone;
                    _viewBottom.Visibility = ViewStates.Visible;
                    break;
            }
        }
	}
}
