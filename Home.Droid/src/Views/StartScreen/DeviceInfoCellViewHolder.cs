/*
 * Shows one configured device in the list. The constructor finds the views and hooks the connect
 * and delete clicks once each. It then defers all bindings until a ConfiguredDeviceInfo data
 * context exists. Connect runs the item-selected command with the row's current item. Delete does
 * not call a command: it publishes a DeleteDeviceInfoMessage carrying the device GUID through the
 * messenger. Dispose removes both click handlers.
 */
using System;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Home.Core.Models;
using Helper.Models.Localisation;

namespace Home.Droid.Views.StartScreen
{
    public class DeviceInfoCellViewHolder : MvxRecyclerViewHolder
    {
        private View _androidDeviceInfoCell;
        private ImageView _androidProgressView;
        private ImageView _androidImageViewImageProgress;
        private ImageView _androidProgress;
        private ImageView _androidErrorImage;
        private ImageView _androidWarningImage;
        private ImageView _androidInfoImage;
        private TextView _androidTextViewDeviceName;
        private TextView _androidTextViewDeviceFamily;
        private Button _androidButtonConnect;
        private Button _androidButtonDelete;
        private View _androidConnectedMarker;

        /// <summary>
        /// One flag per button, so each click handler is attached at most once per holder.
        /// </summary>
        private bool _isSetupButtonConnectOnClickCalled;
        private bool _isSetupButtonDeleteOnClickCalled;
        /// <summary>
        /// May be null, in which case a connect click does nothing.
        /// </summary>
        private readonly IMvxAsyncCommand<ConfiguredDeviceInfo> _itemSelectedCommand;

        public DeviceInfoCellViewHolder(
            View itemView,
            IMvxAndroidBindingContext context,
            IMvxAsyncCommand<ConfiguredDeviceInfo> itemSelectedCommand)
            : base(itemView, context)
        {
            _itemSelectedCommand = itemSelectedCommand;

            InitializeViews(itemView);
            SetupButtonConnectOnClick();
            SetupButtonDeleteOnClick();
            // Binding comes last because the binding lambdas use the view fields filled in by
            // InitializeViews.
            BindViews();
        }

        private void InitializeViews(View rootView)
        {
            _androidDeviceInfoCell = rootView.FindViewById<View>(Resource.Id.deviceInfoCell);
            _androidConnectedMarker = rootView.FindViewById<View>(Resource.Id.connectedMarker);
            _androidImageViewImageProgress = rootView.FindViewById<ImageView>(Resource.Id.imageViewImageProgress);
            _androidTextViewDeviceName = rootView.FindViewById<TextView>(Resource.Id.textViewDeviceName);
            _androidTextViewDeviceFamily = rootView.FindViewById<TextView>(Resource.Id.textViewDeviceFamily);
            _androidButtonConnect = rootView.FindViewById<Button>(Resource.Id.buttonConnect);
            _androidButtonDelete = rootView.FindViewById<Button>(Resource.Id.deleteButton);
            _androidProgressView = rootView.FindViewById<ImageView>(Resource.Id.deviceProgressView);
            _androidProgress = rootView.FindViewById<ImageView>(Resource.Id.progress);
            _androidErrorImage = rootView.FindViewById<ImageView>(Resource.Id.errorImage);
            _androidWarningImage = rootView.FindViewById<ImageView>(Resource.Id.warningImage);
            _androidInfoImage = rootView.FindViewById<ImageView>(Resource.Id.infoImage);
        }

        private void SetupButtonConnectOnClick()
        {
            if (!_isSetupButtonConnectOnClickCalled)
            {
                _isSetupButtonConnectOnClickCalled = true;
                _androidButtonConnect.Click += _androidButtonConnect_Click;
            }
        }

        private void _androidButtonConnect_Click(object sender, EventArgs e)
        {
            if (_itemSelectedCommand != null)
            {
                // The returned task is not awaited, so the click handler returns before the
                // command finishes.
                _itemSelectedCommand.ExecuteAsync(DeviceInfo);
            }
        }

        /// <summary>
        /// Read at click time, so it reflects whatever item the recycled holder is bound to now. A
        /// data context of another type makes the cast throw.
        /// </summary>
        private ConfiguredDeviceInfo DeviceInfo { get => (ConfiguredDeviceInfo)BindingContext.DataContext; }

        private void BindViews()
        {
            // DelayBind postpones building the set until a data context is available. The set is
            // typed against ConfiguredDeviceInfo.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<DeviceInfoCellViewHolder, ConfiguredDeviceInfo>();

                // Converters are looked up by their registered names, such as "ColorToDrawable"
                // here and "ImageProgressConverter" below.
                set.Bind(_androidDeviceInfoCell)
                    .For(v => v.Background)
                    .To(devInfo => devInfo.Color)
                    .WithConversion("ColorToDrawable", null);

                set.Bind(_androidImageViewImageProgress)
                    .For("Image")
                    .To(devInfo => devInfo.ImageName)
                    .WithConversion("ImageProgressConverter", null);

                set.Bind(_androidTextViewDeviceName)
                    .For(v => v.Text)
                    .To(devInfo => devInfo.UserSetName);

                // Binds a two-step path to the Value of the translated family entry, not to the
                // entry itself.
                set.Bind(_androidTextViewDeviceFamily)
                    .For(v => v.Text)
                    .To(devInfo => devInfo.TranslatedDeviceFamily.Value);

                // The progress view and the delete button follow the same delete-mode flag, so
                // they show and hide together.
                set.Bind(_androidProgressView)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.AppState.IsDeleteModeActive);

                set.Bind(_androidButtonDelete)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.AppState.IsDeleteModeActive);

                // The progress image follows HasInfo, not a progress flag, and the info image
                // below follows HasInfo as well; edit these pairs together.
                set.Bind(_androidProgress)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.HasInfo);

                set.Bind(_androidWarningImage)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.HasWarning);

                set.Bind(_androidErrorImage)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.HasError);

                set.Bind(_androidInfoImage)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.HasInfo);

                // A single flag covers both the unreachable state and the already-connected state,
                // so the marker cannot tell them apart.
                set.Bind(_androidConnectedMarker)
                    .For(v => v.Visibility)
                    .To(devInfo => devInfo.IsNotReachableOrAlreadyConnected);

                set.Apply();
            });
        }

        private void SetupButtonDeleteOnClick()
        {
            if (!_isSetupButtonDeleteOnClickCalled)
            {
                _isSetupButtonDeleteOnClickCalled = true;
                _androidButtonDelete.Click += _androidButtonDelete_Click;
            }
        }

        private void _androidButtonDelete_Click(object sender, EventArgs e)
        {
            // The messenger is resolved when the click happens, and this holder is passed as the
            // message sender.
            var messenger = Mvx.Resolve<IMvxMessenger>();
            // A null data context throws here when GUID is read.
            messenger.Publish(new DeleteDeviceInfoMessage(this, DeviceInfo.GUID));
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only on an explicit dispose, not on the finalizer path.
            if (disposing == true)
            {
                if (_androidButtonConnect != null)
                {
                    _androidButtonConnect.Click -= _androidButtonConnect_Click;
                }

                if (_androidButtonDelete != null)
                {
                    _androidButtonDelete.Click -= _androidButtonDelete_Click;
                }
            }

            base.Dispose(disposing);
        }
    }
}
