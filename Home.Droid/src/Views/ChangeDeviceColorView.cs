/*
 * Shows a portrait screen where the user picks a device color from a four-column grid, with a
 * device icon and a color swatch following the view model. OnCreate inflates the layout, looks up
 * the widgets, sets up the grid and its adapter, passes the screen root to TranslateUI and applies
 * the bindings. Each step needs the fields filled by the one before it. Taps on grid cells reach
 * the view model's SelectedColorAtIndexCommand through the adapter, and SetSelectedColor runs once
 * after everything is bound.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.UIElements;
using Home.Droid.Utils;
using Home.Droid.Views.DeviceSetup.inner;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Home.Droid.Views
{
    /// <summary>
    /// SingleTop reuses the instance already at the top of the task instead of stacking a second
    /// copy of this screen.
    /// </summary>
    [Activity(
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop
    )]
    [AnimatedActivityPresentation(
        CallingActivityAnimation = Resource.Animation.slide_out_to_left,
        ShowActivityAnimation = Resource.Animation.slide_in_from_right,
        FinishActivityAnimation = Resource.Animation.slide_out_to_right
    )]
    public class ChangeDeviceColorView : MvxAppCompatActivity<ChangeDeviceColorViewModel>
    {
        #region UIComponents

        private AppCompatImageButton closeButton;
        private TextView title;
        private ImageView deviceIcon;
        private View colorBackground;
        private MvxRecyclerView colorsGrid;
        private View background;
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Must come before any FindViewById call, which would otherwise find nothing and leave
            // the fields null.
            SetContentView(Resource.Layout.view_changeDeviceColor);

            BindComponents();
            InitComponents();
            // The framework content container holds the inflated layout, so every view on the
            // screen goes to TranslateUI.
            ViewGroup root = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            this.TranslateUI(root);
            SetValues();

            // Runs after SetValues so the bindings already observe any properties the command
            // changes.
            ViewModel.SetSelectedColor.Execute();
        }

        #region InitComponents

        private void BindComponents()
        {
            closeButton = FindViewById<AppCompatImageButton>(Resource.Id.btn_changeColorClose);
            closeButton.Visibility = Android.Views.ViewStates.Visible;
            title = FindViewById<TextView>(Resource.Id.tv_changeColorTitle);
            // This is a one-time assignment, not a binding, so the title keeps this text even if
            // the localized value changes later.
            title.Text = ViewModel.Loca["Devices.Color.Edit.Title"].Value;
            deviceIcon = FindViewById<ImageView>(Resource.Id.iv_deviceIcon);
            colorBackground = FindViewById<View>(Resource.Id.selectdevice_background_color_hex);
            colorsGrid = FindViewById<MvxRecyclerView>(Resource.Id.rv_deviceSetupColors);
            background = FindViewById<View>(Resource.Id.background);
        }

        private void InitComponents()
        {
            colorsGrid.ItemTemplateId = Resource.Layout.view_deviceSetupCell;
            // Four columns, so for example ten colors fill rows of 4, 4 and 2 cells.
            colorsGrid.SetLayoutManager(new GridLayoutManager(this, 4));
            colorsGrid.HasFixedSize = true;
            // The adapter reuses the activity's binding context, so cells bind within the same
            // context, and a tapped cell's index goes to the view model command.
            ColorCellAdapter adapter = new ColorCellAdapter((IMvxAndroidBindingContext)this.BindingContext)
            {
                OnItemClick = ViewModel.SelectedColorAtIndexCommand
            };
            colorsGrid.Adapter = adapter;
        }

        private void SetValues()
        {
            var set = this.CreateBindingSet<ChangeDeviceColorView, ChangeDeviceColorViewModel>();

            set.Bind(closeButton).For("Click").To(vm => vm.CloseCommand);
            // The DeviceColorIcon converter turns the device's image name into the drawable that
            // is shown.
            set.Bind(deviceIcon).For(view => view.ImageDrawable).To(vm => vm.DeviceInfo.ImageName).WithConversion("DeviceColorIcon");
            set.Bind(colorBackground).For(view => view.Background).To(vm => vm.BackgroundColor).WithConversion("MvxTypedColor");
            set.Bind(colorsGrid).For(view => view.ItemsSource).To(vm => vm.ColorSelectionList);
            // The demo-mode overlay is visible only while demo mode is active and is tinted with
            // DemoModeColor.
            set.Bind(background).For("Visible").To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(background).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            // None of the bindings above take effect until Apply is called.
            set.Apply();
        }

        #endregion
    }
}
