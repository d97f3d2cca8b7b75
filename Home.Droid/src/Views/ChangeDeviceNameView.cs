/*
 * Shows a screen for renaming a device, backed by ChangeDeviceNameViewModel. OnCreate inflates the
 * layout, finds the views, translates their text and then binds them, in that order, because each
 * step uses the views found by the step before. The entry field is bound to the view model's
 * TmpName. SaveCommand runs from the save button and again on every pause, so leaving the screen
 * also triggers the save.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Home.Core.ViewModels;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace Home.Droid.Views
{
    /// <summary>
    ///     Changing the device name
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    [AnimatedActivityPresentation(CallingActivityAnimation = Resource.Animation.no_change,
                                  ShowActivityAnimation = Resource.Animation.fading_in,
                                  FinishActivityAnimation = Resource.Animation.fading_out)]
    public class ChangeDeviceNameView : MvxAppCompatActivity<ChangeDeviceNameViewModel>
    {
#region Variables

        //General
        private AppCompatImageButton _imgCloseButton;
        private TextView _txtTitle;
        private EditText _nameEditText;

        //Name
        private EditText _nameEntry;

        //Save
        private Button _saveButton;

        //BackgroundColor
        private View _rootViewForDesign;

#endregion

#region Methods

#region Life Cycle
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The layout must be set before InitUI, because FindViewById only finds views of the
            // inflated content.
            SetContentView(Resource.Layout.ChangeDeviceNameView);

            InitUI();

            // Android.Resource.Id.Content is the framework container that holds the inflated
            // layout, so TranslateUI reaches every view of this screen.
            var rootView = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            this.TranslateUI(rootView);

            // Bindings come last because they target the fields that InitUI assigned.
            SetBindings();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Runs the same command the save button is bound to whenever the activity loses the
            // foreground, not only when the button is pressed.
            ViewModel.SaveCommand.Execute();
        }
#endregion

#region Initialisation

        /// <summary>
        ///     Find and Initialisation of UI elements.
        /// </summary>
        private void InitUI()
        {
            _nameEditText       = FindViewById<EditText>(Resource.Id.txtName);
            _imgCloseButton     = FindViewById<AppCompatImageButton>(Resource.Id.btn_close);
            _imgCloseButton.Visibility = ViewStates.Visible;
            _txtTitle           = FindViewById<TextView>(Resource.Id.header_txt);

            _nameEntry = FindViewById<EditText>(Resource.Id.txtNameEntry);
            // Editor actions on the entry field, such as the keyboard's action key, go to
            // EditTextActionListener, which is given this activity and _nameEditText.
            _nameEntry.SetOnEditorActionListener(new EditTextActionListener(this, _nameEditText));

            _saveButton = FindViewById<Button>(Resource.Id.btnSave);

            _rootViewForDesign = FindViewById(Resource.Id.root_view);
        }
#endregion

        protected override void OnResume()
        {
            base.OnResume();

            // Focus moves to _nameEditText each time the screen comes back to the foreground, not
            // only on first creation.
            _nameEditText.RequestFocus();
        }

        /// <summary>
        ///     Definition of Bindings of          ModelViewView (Properties)
        ///                                  Xamarin.Android view elements (UI)
        /// </summary>
        private void SetBindings()
        {
            var set = this.CreateBindingSet<ChangeDeviceNameView, ChangeDeviceNameViewModel>();

            // Click is named explicitly so that tapping the image button runs CloseCommand.
            set.Bind(_imgCloseButton).For("Click").To(viewModel => viewModel.CloseCommand);
            set.Bind(_txtTitle).To(viewModel => viewModel.Loca["configRight_rename_top"].Value);
            // Without For, the EditText uses its default Text target both ways, so typing updates
            // TmpName before SaveCommand reads it.
            set.Bind(_nameEntry).To(vm => vm.TmpName);
            set.Bind(_saveButton).To(viewModel => viewModel.SaveCommand);
            // Both of these bindings target the root view's background: one follows the demo mode
            // flag, the other the demo mode colour through the custom background target.
            set.Bind(_rootViewForDesign).For("Background").To(viewModel => viewModel.AppState.IsDemoModeActive);
            set.Bind(_rootViewForDesign).For(MvxViewBackgroundTargetBinding.PropertyName).To(viewModel => viewModel.Colors.DemoModeColor);
            set.Apply();
        }

        /// <summary>
        ///     Hides the soft keyboard of the given edit text
        /// </summary>
        /// <param name="et"></param>
        private void hideKeyboard(EditText et)
        {
            // Hides the keyboard attached to the window that holds et; a flags value of 0 adds no
            // extra conditions.
            var inputMethodManager = (InputMethodManager) GetSystemService(InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(et.WindowToken, 0);
        }

#endregion
    }
}
