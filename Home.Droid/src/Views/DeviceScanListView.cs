/*
 * Shows scanned device groups as a horizontal list that snaps to items, along with a text view and
 * a root view that take their text and colours from the view model. OnCreateView inflates the
 * layout with binding and looks up the three views. It then configures the list, translates the UI
 * and applies the bindings. Setup must run after Initialise because it uses deviceList. The
 * bindings are applied last, so the ItemsSource binding reaches the adapter that Setup assigns.
 */
using Android.Views;
using Home.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Droid.Support.V4;
using App = Android.App.Application;
using Home.Droid.Utils;
using Android.OS;
using Android.Runtime;
using Home.Droid.Views.DeviceScan.inner;
using Android.Locations;
using Android.Support.V7.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using LocationManager = Android.Locations.LocationManager;
using Android.Widget;
using TargetBinding = Home.Droid.TargetBindings.MvxViewBackgroundTargetBinding;
using Android.Util;
using static Android.Support.V7.Widget.RecyclerView;
using MvvmCross.Binding.Droid.BindingContext;
using Home.Core;

namespace Home.Droid.Views
{
    /// <summary>
    /// Hosted in content_frame under BlurOverlayViewModel, with fade animations for enter, exit and
    /// pop, and kept as a cached fragment.
    /// </summary>
    [RegisterAttribute("DeviceScanListView")]
    [MvxFragmentPresentationAttribute(typeof(BlurOverlayViewModel),
    Resource.Id.content_frame, // The ID of the container view where the fragment will be shown
    false, // The fragment is not added to the back stack
    Resource.Animation.abc_fade_in,
    Resource.Animation.abc_fade_out,
    Resource.Animation.abc_fade_in,
    Resource.Animation.abc_fade_out,
    int.MinValue,
    null,
    false,
    IsCacheableFragment = true)]

    public class DeviceScanListView : MvxFragment<DeviceScanListViewModel>
    {

        private MvxRecyclerView deviceList;
        private TextView noDevicesText;
        private View rootView;
        /// <summary>
        /// Passed unchanged (divided by 1) as the first argument of the edge decorator in Setup.
        /// </summary>
        private int edgeOffset = 256;


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {



            base.OnCreateView(inflater, container, savedInstanceState);
            // With a null parent, the layout is inflated without being attached to the container,
            // and this view becomes the fragment's root.
            var ignored = this.BindingInflate(Resource.Layout.DeviceScanList_View, null);
            Initialise(ignored);
            Setup();
            this.TranslateUI((ViewGroup)ignored);
            SetupBindings();
            return ignored;

        }



        private void Initialise(View view)
        {
            rootView = view.FindViewById(Resource.Id.DeviceScan_Root);
            deviceList = view.FindViewById<MvxRecyclerView>(Resource.Id.deviceList);
            noDevicesText = view.FindViewById<TextView>(Resource.Id.noDevices);
        }

        private void Setup()
        {
            deviceList.ItemTemplateId = Resource.Layout.Device_Small;
            // Horizontal and not reversed, so items run left to right.
            deviceList.SetLayoutManager(new LinearLayoutManager(Context, Android.Support.V7.Widget.LinearLayoutManager.Horizontal, false));
            // After a scroll or fling, the LinearSnapHelper settles the list on the item closest
            // to its centre.
            SnapHelper snapHelper = new LinearSnapHelper();
            snapHelper.AttachToRecyclerView(deviceList);

            // The second argument is the display density, for example 3.0 on a screen with three
            // pixels per dp.
            DeviceGroupEdgeDecorator edgeDecorator = new DeviceGroupEdgeDecorator(edgeOffset / 1, getSpaceForActionBar());
            deviceList.AddItemDecoration(edgeDecorator);

            // This cast needs BindingContext to be an Android binding context. The adapter gets
            // both view-model commands so that item views can trigger firmware fixes and
            // connections.
            DeviceGroupAdapter adapter = new DeviceGroupAdapter((IMvxAndroidBindingContext)BindingContext, ViewModel.FixDeviceGroupFirmwareCommand, ViewModel.ConnectToDeviceGroupCommand);
            deviceList.Adapter = adapter;

        }

        private void SetupBindings()
        {
            var set = this.CreateBindingSet<DeviceScanListView, DeviceScanListViewModel>();
            set.Bind(deviceList).For(list => list.ItemsSource).To(vm => vm.DeviceGroups);
            set.Bind(noDevicesText).To(vm => vm.Loca[""].Value);
            set.Bind(rootView).For("").To(vm => vm.AppState.IsDemoModeActive);
            // The background colour of the root follows DemoModeColor through the custom
            // background target binding.
            set.Bind(rootView).For(TargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);
            set.Apply();
        }

        /// <summary>
        /// Returns the density factor from the real display metrics, for example 2.0 when one dp is
        /// two pixels. Activity must be non-null, which holds here because it is only called from
        /// OnCreateView.
        /// </summary>
        private float getSpaceForActionBar()
        {
            DisplayMetrics metrics = new DisplayMetrics();
            ((Android.App.Activity)Activity).WindowManager.DefaultDisplay.GetRealMetrics(metrics);

            return metrics.Density;
        }



    }
}
