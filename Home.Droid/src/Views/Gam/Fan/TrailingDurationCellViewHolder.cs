/*
 * Binds one row of the trailing-duration list to its item and turns a tap on the row's button into
 * a call of the selection command with that item. The constructor looks up the three child views
 * first, because both the deferred bindings and the click handler use them. The bindings wait
 * until the row receives a data context. The click handler is attached at once but reads the row's
 * item only when tapped.
 */
using System;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Helper.Models.Localisation;
using Home.Core.Models.Fan;
using Home.Core.ViewModels.Gam.Fan;
using Home.Droid.TargetBindings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform;

namespace Home.Droid.Views.Gam.Fan
{

    public class TrailingDurationCellViewHolder : MvxRecyclerViewHolder
    {
        private readonly IMvxCommand<TrailingDurationItem> _itemSelectedCommand;
        private TextView _durationLocalised;
        private ImageView _checkImageView;
        private Button _button;
        /// <summary>
        /// This flag makes sure the click handler is subscribed at most once per holder.
        /// </summary>
        private bool _isInitialized;

        public TrailingDurationCellViewHolder(
            View itemView, IMvxAndroidBindingContext context,
            IMvxCommand<TrailingDurationItem> itemSelectedCommand) :
            base(itemView, context)
        {
            _itemSelectedCommand = itemSelectedCommand;
            Init(itemView);
            FromBinding();
            SetupButtonClickListener();
        }

        private void Init(View dv)
        {
            _durationLocalised = dv.FindViewById<TextView>(Resource.Id.trailingDurationText);
            _checkImageView = dv.FindViewById<ImageView>(Resource.Id.trailingDurationSelectImage);
            _button = dv.FindViewById<Button>(Resource.Id.blueButton);
        }

        private void FromBinding()
        {
            // DelayBind defers building these bindings until the holder has a data context, so
            // they are applied against an actual item rather than nothing.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<TrailingDurationCellViewHolder, TrailingDurationItem>();
                set.Bind(_durationLocalised).To(x => x.Text.Value);
                // The check image's visibility follows the item's IsSelected flag, so only
                // selected rows show the mark.
                set.Bind(_checkImageView).For(MvxViewVisibilityTargetBinding.PropertyName).To(x => x.IsSelected);
                set.Apply();
            });
        }

        private void SetupButtonClickListener()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;
            _button.Click += OnItemClick;
        }

        private  void OnItemClick(object sender, EventArgs eventArgs)
        {
            // The item is read at tap time, so a reused row sends the item it currently shows. A
            // null command makes the tap do nothing.
            _itemSelectedCommand?.Execute(DataContext);
        }

        private TrailingDurationItem DataContext => (TrailingDurationItem)BindingContext.DataContext;

    }
}
