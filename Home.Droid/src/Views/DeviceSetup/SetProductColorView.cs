/*
 * Shows a fragment in the blur overlay where the user picks a color for a device from a grid.
 * OnCreateView inflates the Setproductcolor layout, stores its widgets, builds the color list and
 * its adapter, translates the text and then binds everything to SetProductColorViewModel. The view
 * model's color list, background color, product image and save command drive the widgets. Clicks
 * on cells go to the view model's index command. A progress overlay shows and tints itself from
 * demo mode state.
 */
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Home.Core.ViewModels.DeviceSetup;
using Home.Droid.Utils;
using Android.Views.InputMethods;
using Home.Droid.CustomViews;
using Home.Core.Services.Interfaces;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Platform;
using Home.Droid.Views.DeviceSetup.inner;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.BindingContext;
using Android.Support.V7.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using Home.Core.ViewModels;
using Home.Droid.TargetBindings;

namespace Home.Droid.Views.DeviceSetup
{
    [MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.content_blur_frame, false,
                2131034112, 2131034113, 2131034112, 2131034113, IsCacheableFragment = true)]
    [Register("SetProductColorView")]
    public class SetProductColorView : MvxFragment<SetProductColorViewModel>
    {
        ImageView _productImage;
        View _background;
        MvxRecyclerView _colorList;
        Button _saveButton;
        View _progressOverlay;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.Setproductcolor, null);

            PrepareView(view);

            // This must follow PrepareView, because it configures _colorList. It also reads
            // ViewModel for the click command, so the view model must already be set.
            SetupList();

            this.TranslateUI((ViewGroup)view);

            SetupBindings();

            return view;
        }

        private void PrepareView(View view)
        {
            _progressOverlay = view.FindViewById(Resource.Id.progress_overlay);
            _productImage = view.FindViewById<ImageView>(Resource.Id.icon);
            _background = view.FindViewById<View>(2131296413);
            _colorList = view.FindViewById<MvxRecyclerView>(Resource.Id.list);
            _saveButton = view.FindViewById<Button>(Resource.Id.actionButton);
        }


        private void SetupList()
        {
            _colorList.ItemTemplateId = Resource.Layout.colorItem;
            // The grid has four columns, so for example eight colors fill two rows of four.
            _colorList.SetLayoutManager(new GridLayoutManager(Context, 4));
            // This tells the RecyclerView that changes to its items don't change the list's own
            // size, so it can skip re-measuring itself.
            _colorList.HasFixedSize = true;

            // The adapter shares the fragment's binding context so that each cell inflated from
            // colorItem can bind to its own item. It is given the view model's command to run on
            // cell clicks.
            var adapter =
                new ColorCellAdapter((IMvxAndroidBindingContext)BindingContext)
                {
                    OnItemClick = ViewModel.SelectedColorAtIndexCommand
                };

            _colorList.Adapter = adapter;
        }

        private void SetupBindings()
        {
            var set = this.CreateBindingSet<SetProductColorView, SetProductColorViewModel>();

            set.Bind(_productImage)
                .For(v => v.Drawable)
                .To(vm => vm.DeviceInfo.ImageName)
                .WithConversion(Constants.MvxNameToImageDrawableValueConverter);

            // The view model's background color passes through the color converter before it is
            // set as this view's background.
            set.Bind(_background).For(v => v.Background)
                .To(vm => vm.BackgroundColor)
                .WithConversion(Constants.ColorValueConverter);

            // The adapter is already in place, so the items bound here are displayed through
            // ColorCellAdapter.
            set.Bind(_colorList).For(v => v.ItemsSource).To(vm => vm.ColorSelectionList);
            set.Bind(_saveButton).To(vm => vm.SaveCommand);

            set.Bind(_progressOverlay)
                .For(v => v.BindVisible())
                .To(vm => vm.AppState.IsDemoModeActive);

            // The overlay is shown only in demo mode and is painted with the demo mode color
            // through the custom background target binding.
            set.Bind(_progressOverlay)
                .For(TargetBindings.MvxViewBackgroundTargetBinding.PropertyName)
                .To(vm => vm.Colors.DemoModeColor);

            // No binding takes effect until Apply, so every Bind must come before this call.
            set.Apply();
        }
    }
}
