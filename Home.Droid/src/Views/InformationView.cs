/*
 * Shows device information from InformationViewModel: a header with a close button, the
 * user-chosen name, a colour swatch, firmware, model and article values, and buttons that run
 * commands to change the name and password or the colour. OnCreate inflates the layout, finds the
 * views, translates them and binds them in that order, because each step relies on views found
 * earlier. The header title is set once from the Loca table. The other shown values come from
 * bindings and follow later view model changes.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using Home.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.Converters;
using Home.Core.Models.DataPoints;
using Android.Util;
using ValueConversionDictionary = System.Collections.Generic.Dictionary<int, int>;
using Home.Droid.TargetBindings;
using Home.Droid.Presentation;
using Android.Views.InputMethods;
using Home.Droid.Utils;
using Android.Support.V7.App;

namespace Home.Droid.Views
{
    [Activity(
         ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
         LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [AnimatedActivityPresentation(CallingActivityAnimation = Resource.Animation.no_change,
                              ShowActivityAnimation = Resource.Animation.slide_from_left_to_right_in,
                              FinishActivityAnimation = Resource.Animation.slide_from_right_to_left_out)]
    public class InformationView : MvxAppCompatActivity<InformationViewModel>
    {
#region Variables
        // top left
        AppCompatImageButton _imgCloseButton;
        TextView _txtTitle;

        Button _changeNameAndPassword;
        Button _changeColorScheme;
        View _colorIndicator;
        TextView _userSetName;
        TextView _serialId;
        TextView _modelName;
        TextView _articleNumber;

        View _rootViewForDesign;
#endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

#region Set Layout + first Defintitions

            // This call must come before InitUI, because the FindViewById calls only see views of
            // the inflated layout.
            SetContentView(Resource.Layout.InformationView);
#endregion

            InitUI();

            var rootView = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            // TranslateUI gets the framework content container, so it reaches every view of this
            // layout.
            this.TranslateUI(rootView);

            SetBindings();
        }

#region Initialisation

        private void InitUI()
        {
            _imgCloseButton = FindViewById<AppCompatImageButton>(Resource.Id.btn_close);
            _imgCloseButton.Visibility = ViewStates.Visible;
            _txtTitle       = FindViewById<TextView>(Resource.Id.header_txt);
            // The title is set once from the localisation table instead of being bound, so it does
            // not follow later changes to that entry. It relies on ViewModel being available after
            // base.OnCreate.
            _txtTitle.Text  = ViewModel.Loca["configLeft_title"].Value;

            _changeNameAndPassword  = FindViewById<Button>(Resource.Id.btn_changeNameAndPassword);
            _changeColorScheme      = FindViewById<Button>(Resource.Id.btn_changeColor);

            _colorIndicator = FindViewById(Resource.Id.View_ColorIndicator);

            _serialId = FindViewById<TextView>(Resource.Id.txt_equipmentNumberValue);
            _userSetName = FindViewById<TextView>(Resource.Id.txt_useSetNameValue);
            _modelName = FindViewById<TextView>(Resource.Id.txt_modelNameValue);
            _articleNumber = FindViewById<TextView>(Resource.Id.txt_articleNumberValue);

            _rootViewForDesign = FindViewById(Resource.Id.root_view);
        }
#endregion

        private void SetBindings()
        {
            var set = this.CreateBindingSet<InformationView, InformationViewModel>();

            // Click is named explicitly for the image button. The text buttons below use their
            // default target to run their commands.
            set.Bind(_imgCloseButton).For("Click").To(viewModel => viewModel.CloseCommand);
            set.Bind(_changeNameAndPassword).To(viewModel => viewModel.ChangeNameAndPasswordCommand);
            set.Bind(_changeColorScheme).To(viewModel => viewModel.ChangeColorCommand);
            // The colour value passes through the converter registered as DeviceColor, with no
            // parameter, and becomes the swatch's background.
            set.Bind(_colorIndicator).For(v => v.Background).To(vm => vm.DeviceInfo.Color).WithConversion("DeviceColor", null);
            // These TextViews use the default Text target, so each one shows its bound value.
            set.Bind(_userSetName).To(vm => vm.DeviceInfo.UserSetName);
            set.Bind(_serialId).To(vm => vm.DataPoints.FirmwareVersionShortString);
            set.Bind(_modelName).To(vm => vm.DataPoints.ModelNumberString);
            set.Bind(_articleNumber).To(vm => vm.DataPoints.ArticleNumber);
            // The root background is bound twice: once to the demo mode flag and once, through the
            // custom background target, to the demo mode colour.
            set.Bind(_rootViewForDesign).For("Background").To(viewModel => viewModel.AppState.IsDemoModeActive);
            set.Bind(_rootViewForDesign).For(MvxViewBackgroundTargetBinding.PropertyName).To(viewModel => viewModel.Colors.DemoModeColor);

            // Apply activates all the bindings in the set at once. Nothing is bound before this
            // call.
            set.Apply();
        }

    }
}
