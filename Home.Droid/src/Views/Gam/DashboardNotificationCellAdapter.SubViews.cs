/*
 * Supplies the recycler adapter and item template selector for dashboard notification cells. The
 * adapter gives each new cell its own binding context and wraps the inflated view in a
 * DashboardNotificationCellViewHolder, while the selector puts every item in view type 0 with one
 * shared layout.
 */
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Home.Droid.Views.Gam
{
	public class DashboardNotificationCellAdapter : MvxRecyclerAdapter
	{
		#region Lifecycle
		public DashboardNotificationCellAdapter
			(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
		{
		}
		#endregion

		#region ViewHolder
		override
			public global::Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// A separate context per holder keeps each cell's bindings apart, and the same context
			// is passed to both inflation and the holder.
			var bindingContext = new MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);
			var view = this.InflateViewForHolder(parent, viewType, bindingContext);
			return new DashboardNotificationCellViewHolder(view, bindingContext);
		}
		#endregion
	}

	/// <summary>
	/// Notifications cell template selector.
	/// Hint: Any different templates can be implemented here
	/// </summary>
	public class DashboardNotificationRecyclerViewTemplateSelector : IMvxTemplateSelector
	{
		public int GetItemLayoutId(int fromViewType)
		{
			return Resource.Layout.cell_dashboard_notification;
		}

		public int GetItemViewType(object forItemObject)
		{
			// Because every item reports type 0, GetItemLayoutId is only ever asked about type 0.
			return 0;
		}
	}
}
