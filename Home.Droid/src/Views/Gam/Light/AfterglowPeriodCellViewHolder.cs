/*
 * Binds one afterglow-period row to its AfterglowPeriodItem and forwards taps on the row to a
 * command. The constructor looks up the views, queues the bindings and hooks the click handler.
 * The bindings are applied only once MvvmCross gives the holder an item. Because holders are
 * recycled, the click handler reads the current DataContext at tap time instead of storing an
 * item.
 */
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Home.Core.Models.Light;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Home.Droid.Views.Gam.Light
{
    public class AfterglowPeriodCellViewHolder : MvxRecyclerViewHolder
    {
        private readonly IMvxCommand<AfterglowPeriodItem> _itemSelectedCommand;
        private TextView _nameLabel;
        private ImageView _canGamCheckImageView;
        private Button _itemButton;

        private bool _initialized;

        public AfterglowPeriodCellViewHolder(View itemView, IMvxAndroidBindingContext context, IMvxCommand<AfterglowPeriodItem> itemSelectedCommand)
            : base(itemView, context)
        {
            _itemSelectedCommand = itemSelectedCommand;
            // The order matters: SetupBindings and SetupListeners use the fields that FindViews
            // fills, so calling them first would bind or subscribe on null views.
            FindViews(itemView);
            SetupBindings();
            SetupListeners();
        }

        private void FindViews(View v)
        {
            _nameLabel = v.FindViewById<TextView>(Resource.Id.NameLabel);
            _canGamCheckImageView = v.FindViewById<ImageView>(Resource.Id.CanGamCheckImageView);
            _itemButton = v.FindViewById<Button>(Resource.Id.ItemButton);
        }

        private void SetupBindings()
        {
            // DelayBind postpones building the binding set until the holder has a DataContext,
            // which is when RecyclerView first binds an item to it.
            this.DelayBind(() =>
            {
                MvxFluentBindingDescriptionSet<AfterglowPeriodCellViewHolder, AfterglowPeriodItem> set =
                    this.CreateBindingSet<AfterglowPeriodCellViewHolder, AfterglowPeriodItem>();

                set.Bind(this._nameLabel).To(vm => vm.Text.Value);
                set.Bind(this._canGamCheckImageView).For(v => v.BindImage1()).To(vm => vm.IsSelected);
                set.Apply();
            });
        }

        private void SetupListeners()
        {
            // The constructor runs once per holder and the flag starts false, so this subscribes
            // exactly once even though the holder is reused for many items.
            if (_initialized == false)
            {
                _initialized = true;
                _itemButton.Click += OnItemClick;
            }
        }

        private void OnItemClick(object sender, System.EventArgs e)
        {
            // With no command passed in, taps do nothing.
            _itemSelectedCommand?.Execute(DataContext);
        }

        private AfterglowPeriodItem DataContext => (AfterglowPeriodItem)BindingContext.DataContext;
    }
}
