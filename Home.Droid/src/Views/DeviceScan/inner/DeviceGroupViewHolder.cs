/*
 * Shows one device group in a recycler list cell: image, type, family, recovery and unconfigured
 * messages, and two buttons whose text and visibility follow the group. The constructor looks up
 * the child views, attaches the button clicks once through Init, and defers Bind until a data
 * context exists. Each click runs the matching async command with the series of the group bound at
 * click time, so a recycled holder acts on whichever group it now shows. Dispose removes the click
 * handlers.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Home.Core.Models;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Home.Droid.Views.DeviceScan.inner
{
    public class DeviceGroupViewHolder : MvxRecyclerViewHolder
    {
        private readonly MvxAppCompatImageView _image;
        private readonly TextView _title;
        private readonly TextView _family;
        private readonly Button _connectBtn;
        private readonly Button _fixFirmwareBtn;
        private readonly TextView _deviceRecoveryMessage;
        private readonly TextView _deviceUnconfiguredMessage;

        private IMvxAsyncCommand<WeltaviaDeviceSeries> _onItemConnectClick;
        private IMvxAsyncCommand<WeltaviaDeviceSeries> _onItemFixFirmwareClick;
        /// <summary>
        /// Guards Init so each button handler is attached at most once; attaching twice would run
        /// every command twice per click.
        /// </summary>
        private bool _isInit;

        public DeviceGroupViewHolder(View itemView, IMvxAndroidBindingContext context, 
            IMvxAsyncCommand<WeltaviaDeviceSeries> onItemFixFirmwareClick, 
            IMvxAsyncCommand<WeltaviaDeviceSeries> onItemConnectClick 
            ) : base(itemView, context)
        {
            _onItemFixFirmwareClick = onItemFixFirmwareClick; 
            _onItemConnectClick = onItemConnectClick; 
            _image = itemView.FindViewById<MvxAppCompatImageView>(Resource.Id.inner_device_group_image);
            _title = itemView.FindViewById<TextView>(Resource.Id.inner_device_group_title);
            _family = itemView.FindViewById<TextView>(Resource.Id.inner_device_group_family);
            _connectBtn = itemView.FindViewById<Button>(Resource.Id.inner_device_group_connect_button);
            _fixFirmwareBtn = itemView.FindViewById<Button>(Resource.Id.get_info_fix_firmware_btn);
            _deviceRecoveryMessage = itemView.FindViewById<TextView>(Resource.Id.inner_device_group_recovery_message);
            _deviceUnconfiguredMessage = itemView.FindViewById<TextView>(Resource.Id.inner_device_group_onboarding_message);


            Init();
            // DelayBind runs Bind only once a data context is set, since the binding set targets
            // DeviceGroup properties.
            this.DelayBind(Bind);
        }

        private void Init()
        {
            if (!_isInit)
            {
                _isInit = true;
                  _connectBtn.Click += DeviceConnectButtonClicked;
                  _fixFirmwareBtn.Click += DeviceFirmwareUpdateButtonClicked;
            }
        }

        private void DeviceConnectButtonClicked(object sender, EventArgs e)
        {
            if(_onItemConnectClick != null)
            {
                // A null command makes the click do nothing; the series is read from the group
                // bound at this moment.
                _onItemConnectClick.ExecuteAsync(DeviceGroup.Series);
            }
        }

        private void DeviceFirmwareUpdateButtonClicked(object sender, EventArgs e)
        {
            if (_onItemFixFirmwareClick != null)
            {
                _onItemFixFirmwareClick.ExecuteAsync(DeviceGroup.Series);
            }
        }

        /// <summary>
        /// Casts the data context on every read, so after recycling it reflects the item the holder
        /// currently shows.
        /// </summary>
        private DeviceGroup DeviceGroup => (DeviceGroup)BindingContext.DataContext;
       

        /// <summary>
        ///     Free up all items to prevent memory leaks.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only on explicit disposal; the finalizer path leaves other
            // managed objects alone.
            if (disposing)
            {
                if (_connectBtn != null)
                {
                    _connectBtn.Click -= DeviceConnectButtonClicked;
                }

                if (_fixFirmwareBtn != null)
                {
                    _fixFirmwareBtn.Click -= DeviceFirmwareUpdateButtonClicked;
                }
            }
            base.Dispose(disposing);

        }

        private void Bind()
        {
            var set = this.CreateBindingSet<DeviceGroupViewHolder, DeviceGroup>();
            // The image name goes through the DrawableId converter to become a drawable resource
            // for the Image property.
            set.Bind(_image).For("Image").To(dg => dg.ImageName).WithConversion("DrawableId" );
            set.Bind(_title).To(dg => dg.DeviceTypeString);
            set.Bind(_family).To(dg => dg.TranslatedDeviceFamily.Value);
            set.Bind(_deviceRecoveryMessage).To(dg => dg.DevicesNeedingRecoveryText);
            // These booleans drive Visibility, so each message and its button appear only when the
            // group has devices in that state: recovery pairs with the fix firmware button,
            // unconfigured with the connect button.
            set.Bind(_deviceRecoveryMessage).For("Visibility").To(dg => dg.HasDevicesInRecoveryMode);
            set.Bind(_deviceUnconfiguredMessage).To(dg => dg.UnconfiguredDevicesText);
            set.Bind(_deviceUnconfiguredMessage).For("Visibility").To(dg => dg.HasUnconfiguredDevices);
            // The button's text as it stands when Bind runs is the key into Loca, so the layout
            // text serves as a lookup key and is replaced by the localized value.
            set.Bind(_fixFirmwareBtn).For("Text").To(dg => dg.Loca[_fixFirmwareBtn.Text].Value);
            set.Bind(_fixFirmwareBtn).For("Visibility").To(dg => dg.HasDevicesInRecoveryMode);
            set.Bind(_connectBtn).For("Text").To(dg => dg.Loca[_connectBtn.Text].Value);
            set.Bind(_connectBtn).For("Visibility").To(dg => dg.HasUnconfiguredDevices);
            set.Apply();
        }
    }
}
