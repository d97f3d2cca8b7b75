/*
 * Creates the holders for the device list. The footer view type gets an AddDeviceFooterViewHolder
 * with the add-device command, and every other type gets a DeviceInfoCellViewHolder with the
 * item-selected command. It reports one more position than the bound items so that a footer slot
 * exists.
 */
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Home.Core.Models;

namespace Home.Droid.Views.StartScreen
{
    public class DeviceInfoCellAdapter : MvxRecyclerAdapter
    {
        private readonly IMvxAsyncCommand<ConfiguredDeviceInfo> _itemSelectedCommand;
        private readonly IMvxAsyncCommand _addDeviceCommand;

        public DeviceInfoCellAdapter(IMvxAndroidBindingContext bindingContext, IMvxAsyncCommand<ConfiguredDeviceInfo> itemSelectedCommand, IMvxAsyncCommand addDeviceCommand) : base(bindingContext)
        {
            _itemSelectedCommand = itemSelectedCommand;
            _addDeviceCommand = addDeviceCommand;
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context, built on the parent's context and the
            // adapter's layout inflater.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var itemView = this.InflateViewForHolder(parent, viewType, bindingContext);

            // View types come from DeviceInfoRecyclerViewTemplateSelector, which returns the
            // footer type only for a null item.
            if (viewType == DeviceInfoRecyclerViewTemplateSelector.VIEW_TYPE_FOOTER)
            {
                return new AddDeviceFooterViewHolder(itemView, bindingContext, _addDeviceCommand);
            }

            return new DeviceInfoCellViewHolder(itemView, bindingContext, _itemSelectedCommand);
        }

        /// <summary>
        /// One position beyond the bound items is reported. For example, 3 devices give an
        /// ItemCount of 4, and the extra position is where the footer appears.
        /// </summary>
        public override int ItemCount => base.ItemCount + 1;
    }
}
