/*
 * Displays one colour swatch bound to a DeviceColorItem, with its colour as the background and a
 * selection mark while IsSelected is set. A tap runs the assigned integer command with the
 * Position the adapter last stored. The click handler is attached once and removed on dispose.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Home.Core.Models;

namespace Home.Droid.Views.DeviceSetup.inner
{
    public class ColorCellViewHolder : MvxRecyclerViewHolder
    {
        private View _colorView;
        private ImageView _selectedView;
        private bool _subscribed;
        private IMvxCommand<int> _click;

        public int Position { get; set; }

        public ColorCellViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            this.InitView(itemView);
            this.SetupBinding();
        }

        private void InitView(View itemView)
        {
            _colorView = itemView.FindViewById(Resource.Id.colorView);
            _selectedView = itemView.FindViewById<ImageView>(Resource.Id.selectedView);
        }

        private void SetupBinding()
        {
            // DelayBind defers these bindings until the holder has a data context, because the
            // item is not known when the holder is built.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ColorCellViewHolder, DeviceColorItem>();

                set.Bind(_colorView).For(v => v.Background).To(vm => vm.Color).WithConversion<MvxViewColorConverter>();

                set.Bind(_selectedView).For(v => v.Visibility).To(vm => vm.IsSelected);

                set.Apply();
            });
        }

        public IMvxCommand<int> Click
        {
            get { return _click; }
            // Setting null clears the command but leaves the handler attached; HandleClick then
            // does nothing.
            set
            {
                _click = value;
                if (_click != null)
                {
                    Subscribe();
                }
            }
        }

        private void Subscribe()
        {
            // The flag stops repeated assignments from adding the handler twice, which would run
            // the command twice for each tap.
            if (!_subscribed)
            {
                _subscribed = true;
                ItemView.Click += this.HandleClick;
            }
        }

        private void HandleClick(object sender, EventArgs evt)
        {
            if (_click != null)
            {
                _click.Execute(Position);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ItemView != null)
                {
                    ItemView.Click -= this.HandleClick;
                }
            }
            base.Dispose(disposing);
        }
    }
}
