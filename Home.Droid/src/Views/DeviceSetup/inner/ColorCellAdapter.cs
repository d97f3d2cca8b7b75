/*
 * Creates colour swatch view holders for a recycler list and keeps each holder's list position
 * current, so a tap can report which swatch was chosen.
 */
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Home.Droid.Views.DeviceSetup.inner
{
    public class ColorCellAdapter : MvxRecyclerAdapter
    {
        public IMvxCommand<int> OnItemClick { get; set; }

        public ColorCellAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, base.BindingContext.LayoutInflaterHolder);
            var itemView = base.InflateViewForHolder(parent, viewType, bindingContext);
            // OnItemClick is read only here, so it must be set before any rows are created.
            // Holders already made keep the command they were given.
            var vh = new ColorCellViewHolder(itemView, bindingContext)
            {
                Click = this.OnItemClick
            };
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders are reused for other rows, so the position is rewritten on every bind. The
            // cast holds because this adapter creates only ColorCellViewHolder.
            base.OnBindViewHolder(holder, position);
            ((ColorCellViewHolder)holder).Position = position;
        }
    }
}
