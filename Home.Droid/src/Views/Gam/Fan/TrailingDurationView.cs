/*
 * Shows the trailing-duration list as a fragment inside the blur overlay's content frame, with a
 * header, a back button and a vertical list of items. OnCreateView inflates the layout, looks up
 * the views and translates its texts. It then installs the list adapter and template selector, and
 * only after that binds the view model, so the items binding feeds an adapter that already knows
 * how to create rows. A tap on a row reaches the view model's selection command through the
 * adapter and its view holders.
 */
using Android.OS;
using Android.Runtime;

using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels.Gam.Fan;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Droid.Views.Attributes;
using Home.Core.ViewModels;

namespace Home.Droid.Views.Gam.Fan
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.content_frame, true, IsCacheableFragment = true,
        EnterAnimation = Resource.Animation.fade_in,
        ExitAnimation = Resource.Animation.fade_out,
        PopEnterAnimation = Resource.Animation.fade_in,
        PopExitAnimation = Resource.Animation.fade_out)]    
    [Register("TrailingDurationView")]
    public class TrailingDurationView : MvxFragment<TrailingDurationViewModel>
    {
        private MvxRecyclerView _recyclerView;
        private TextView _headerTextView;
        private AppCompatImageButton _goBackButton;
        private View _view;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.XMLTrailingDurationView, null);
            Init(view);
            this.TranslateUI((ViewGroup)view);
            SetupRecyclerView();
            FromBinding();
            return view;
        }

        private void Init(View dv)
        {
            _view = dv.FindViewById(Resource.Id.baseLayout);
            _recyclerView = dv.FindViewById<MvxRecyclerView>(Resource.Id.trailingDurationCellRecyclerView);
            _headerTextView = dv.FindViewById<TextView>(Resource.Id.ChangeReturnItemSelectedHeaderText);
            _goBackButton = dv.FindViewById<AppCompatImageButton>(Resource.Id.goBackImageButton);
            // The back button is made visible here. Its click is bound to the view model's
            // GoBackCommand in FromBinding.
            _goBackButton.Visibility = ViewStates.Visible;
            
        }

        private void SetupRecyclerView()
        {
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
            // ViewModel must already be set at this point, because its selection command is read
            // once and stored in the adapter for all rows.
            var adapter = new TrailingDurationCellAdapter((IMvxAndroidBindingContext)BindingContext, ViewModel.TrailingDurationItemSelectedCommand);
            _recyclerView.Adapter = adapter;
            _recyclerView.ItemTemplateSelector = new TrailingDurationRecyclerViewTemplateSelector();
        }

        private void FromBinding()
        {
            var set = this.CreateBindingSet<TrailingDurationView, TrailingDurationViewModel>();
            // The header text comes from the view model's localisation lookup under the
            // return-item header key.
            set.Bind(_headerTextView).To(x => x.Loca[LocaConstants.ReturnItemHeader].Value);
            set.Bind(_recyclerView).For(x => x.ItemsSource).To(x => x.TrailingDurationItems);
            set.Bind(_goBackButton).For("Click").To(x => x.GoBackCommand);
            // The root background gets the demo-mode colour while demo mode is active and 0
            // otherwise, with the value passed through TranslateColor.
            set.Bind(_view).For(MvxViewBackgroundTargetBinding.PropertyName).TranslateColor(x => x.AppState.IsDemoModeActive ? x.Colors.DemoModeColor : 0);
            set.Apply();
        }
        
    }
}
