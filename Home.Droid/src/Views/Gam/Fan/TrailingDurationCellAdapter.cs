/*
 * Creates the view holders for the trailing-duration list. Each new row gets its own Android
 * binding context, built from the parent's context and the adapter's inflater holder. Each holder
 * also receives the selection command passed in at construction, so a tap on any row reaches that
 * same command.
 */
using Android.Runtime;

using Android.Support.V7.Widget;
using Android.Views;
using Home.Core.Models.Fan;
using Home.Core.ViewModels.Gam.Fan;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;

using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform.Core;

namespace Home.Droid.Views.Gam.Fan
{
    public class TrailingDurationCellAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// This command is shared by every holder the adapter creates. It may be null, which the
        /// holder's click handler tolerates.
        /// </summary>
        private readonly IMvxCommand<TrailingDurationItem> _itemSelectedCommand;

        public TrailingDurationCellAdapter(
            IMvxAndroidBindingContext bindingContext,
            IMvxCommand<TrailingDurationItem> itemSelectedCommand) :
            base(bindingContext)
        {
            _itemSelectedCommand = itemSelectedCommand;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var view = InflateViewForHolder(parent, viewType, itemBindingContext);

            var vh = new TrailingDurationCellViewHolder(view, itemBindingContext, _itemSelectedCommand);
            return vh;
        }
    }
}
