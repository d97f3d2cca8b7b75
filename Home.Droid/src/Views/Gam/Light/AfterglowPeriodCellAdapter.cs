/*
 * Supplies the RecyclerView adapter for AfterglowPeriodItem rows, so that every view holder it
 * creates gets the same item-selected command. The adapter itself holds no per-item state. Row
 * clicks are handled in AfterglowPeriodCellViewHolder, which passes the tapped item to that
 * command.
 */
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using Home.Core.Models.Light;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Home.Droid.Views.Gam.Light
{
    public class AfterglowPeriodCellAdapter : MvxRecyclerAdapter
    {
        private readonly IMvxCommand<AfterglowPeriodItem> _itemSelectedCommand;

        public AfterglowPeriodCellAdapter(
            IMvxAndroidBindingContext bindingContext,
            IMvxCommand<AfterglowPeriodItem> itemSelectedCommand)
            : base(bindingContext)
        {
            _itemSelectedCommand = itemSelectedCommand;
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder gets its own binding context, built from the parent's Android context
            // and the adapter's shared inflater holder, so the holder's bindings follow only the
            // item it is showing.
            var context = new MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, context);
            return new AfterglowPeriodCellViewHolder(itemView, context, _itemSelectedCommand);
        }
    }
}
