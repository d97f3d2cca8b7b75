/*
 * Holds one dashboard notification cell. The constructor finds the icon and text views in the
 * inflated layout, then registers bindings that link them to a DashboardNotificationItem. The
 * bindings are wrapped in DelayBind, so they are built once the holder gets its data context
 * rather than during construction.
 */
using Android.Views;
using FFImageLoading.Cross;
using Home.Core.Models;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Home.Droid.Views.Gam
{
	public class DashboardNotificationCellViewHolder : MvxRecyclerViewHolder
	{
		#region Private variables

		MvxCachedImageView mImageViewIcon;
		Android.Widget.TextView mTextViewNotification;

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initialises a new instance of the <see cref="T:Home.Droid.Views.Gam.DashboardNotificationCellViewHolder"/> class.
		/// View items are passed so injection
		/// </summary>
		/// <param name="viewItem">View item.</param>
		/// <param name="context">Context.</param>
		public DashboardNotificationCellViewHolder
			(View viewItem, IMvxAndroidBindingContext context) : base(viewItem, context)
		{
			// Initialise has to run before BindView because the binding set targets the fields it
			// fills; in the other order the bindings would be given null views.
			this.Initialise(viewItem);
			this.BindView();
		}

		#endregion

		#region Initialisation

		void Initialise(View view)
		{
			this.mImageViewIcon = view.FindViewById<MvxCachedImageView>(Resource.Id.dashboardNotificationViewIcon);
			this.mTextViewNotification = view.FindViewById<Android.Widget.TextView>(Resource.Id.dashboardNotificationViewText);
		}

		#endregion

		#region Bindings

		void BindView()
		{
			this.DelayBind(() =>
			{
				var bindingSet = this.CreateBindingSet<DashboardNotificationCellViewHolder, DashboardNotificationItem>();
				bindingSet.Bind(this.mImageViewIcon)
						  .For(view => view.ImagePath)
						  .To(item => item.Icon);
				// The icon takes two bindings: its image path from Icon, and its tint from
				// IconColor through a custom target binding identified by its PropertyName.
				bindingSet.Bind(this.mImageViewIcon)
						  .For(Home.Droid.TargetBindings.MvxTintColorTargetBinding.PropertyName)
						  .To(item => item.IconColor);
				// The text is bound to the Value of Name, not to Name itself.
				bindingSet.Bind(this.mTextViewNotification)
						  .To(item => item.Name.Value);
				bindingSet.Apply();
			});
		}

		#endregion
	}
}
