/*
 * Shows a bottom-sliding fragment with a vertical list of afterglow periods, hosted in the picker
 * bar holder over the blur overlay. OnCreateView inflates the layout with binding support, finds
 * the views, translates the UI text, sets up the list and then binds the views to the view model.
 * The list adapter is given the view model's selection command, so ViewModel must already be set
 * when setupRecyclerView runs.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Home.Core.Services.Interfaces;
using Home.Core.ViewModels.Gam.Light;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Views.Attributes;

namespace Home.Droid.Views.Gam.Light
{
    /// <summary>
    /// Added to the back stack, so going back pops it with the slide-out animation; marked
    /// cacheable so the fragment can be reused.
    /// </summary>
    [MvxFragmentPresentation(typeof(Core.ViewModels.BlurOverlayViewModel), Resource.Id.pickerBarHolder, AddToBackStack = true, IsCacheableFragment = true,
        EnterAnimation = Resource.Animation.abc_slide_in_bottom, 
        ExitAnimation = Resource.Animation.abc_slide_out_bottom, 
        PopEnterAnimation = Resource.Animation.abc_slide_in_bottom, 
        PopExitAnimation = Resource.Animation.abc_slide_out_bottom)] 
    [Register("AfterglowPeriodView")]
    public class AfterglowPeriodView : MvxFragment<AfterglowPeriodViewModel>
    {
        //=========================================
        // binding variables declaration
        //========================================
        MvxRecyclerView _recyclerView;
        TextView _title;
        AppCompatImageButton _backButton;
        View _demoModeOverlay;

        //=========================================
        // life cycle
        //========================================
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is not used; BindingInflate attaches the layout's MvvmCross bindings
            // to this fragment's binding context.
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.fragment_afterglow_period, null);

            // The order matters: the fields must be filled before translation, adapter setup and
            // binding use them.
            setupVariables(view);
            Home.Droid.Utils.MvxLocaExtension.TranslateUI(this, (ViewGroup)view);
            setupRecyclerView();
            setupBinding();

            return view;
        }

        void setupVariables(View view)
        {
            _recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.rv_periods);
            _title = view.FindViewById<TextView>(Resource.Id.tv_title);
            _backButton = view.FindViewById<AppCompatImageButton>(Resource.Id.ibtn_back);
            _backButton.Visibility = ViewStates.Visible;
            _demoModeOverlay = view.FindViewById(Resource.Id.demoModeOverlay);
        }

        void setupRecyclerView()
        {
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            // Taps on list items are passed through the adapter straight to the view model's
            // selection command.
            var cv = new AfterglowPeriodCellAdapter(BindingContext, ViewModel.AfterglowPeriodItemSelectedCommand);
            _recyclerView.Adapter = cv;
            _recyclerView.ItemTemplateSelector = new AfterglowPeriodTemplateSelector();
        }

        void setupBinding()
        {
            var set = this.CreateBindingSet<AfterglowPeriodView, AfterglowPeriodViewModel>();

            set.Bind(_title).To(viewModel => viewModel.Loca["Periods"].Value);
            set.Bind(_recyclerView).For(v => v.ItemsSource).To(vm => vm.AfterglowPeriodItems);
            set.Bind(_backButton).For("Click").To(viewModel => viewModel.GoBackCommand);
            // The overlay is shown while demo mode is active and is tinted with the demo mode
            // color.
            set.Bind(_demoModeOverlay).For(v => v.Visibility).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(_demoModeOverlay).For(MvxViewBackgroundTargetBinding.PropertyName).To(viewModel => viewModel.Colors.DemoModeColor);

            // None of the bindings above take effect until Apply is called.
            set.Apply();
        }

    }
}
