/*
 * Builds row view holders for a recycler list of device groups and hands each holder two
 * asynchronous commands that take a WeltaviaDeviceSeries, one for fixing firmware and one for
 * connecting. The constructor stores both commands once, and every holder created afterwards gets
 * the same pair.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Home.Core.Models;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Home.Droid.Views.DeviceScan.inner
{
    public class DeviceGroupAdapter : MvxRecyclerAdapter
    {
        private IMvxAsyncCommand<WeltaviaDeviceSeries> _onItemFixFirmwareClick;
        private IMvxAsyncCommand<WeltaviaDeviceSeries> _onItemConnectClick;

        public DeviceGroupAdapter(IMvxAndroidBindingContext bindingContext, IMvxAsyncCommand<WeltaviaDeviceSeries> onItemFixFirmwareClick, IMvxAsyncCommand<WeltaviaDeviceSeries> onItemConnectClick) : base(bindingContext)
        {
            _onItemFixFirmwareClick = onItemFixFirmwareClick;
            _onItemConnectClick = onItemConnectClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each row gets its own binding context that shares the adapter's layout inflater
            // holder, and the view is inflated against that context so the holder's bindings live
            // in it.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, base.BindingContext.LayoutInflaterHolder);
            var view = base.InflateViewForHolder(parent, viewType, bindingContext);
            return new DeviceGroupViewHolder(view, bindingContext, _onItemFixFirmwareClick, _onItemConnectClick);
        }
    }
}
