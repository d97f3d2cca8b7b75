/*
 * Groups the scanned BLE products by device series once, in the constructor, and exposes those
 * groups as a list for binding. Two async commands act on a chosen series. One opens the connect
 * flow. The other collects that series' products that are in recovery mode and passes them to the
 * firmware recovery screen. The groups reflect the scan results present when this view model was
 * created.
 */
using ComLib;
using Home.Core.Models;
using Home.Core.Services;
using Home.Core.Services.Interfaces;
using Home.Core.Utils;
using Home.Core.ViewModels.FirmwareUpdate;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Home.Core.ViewModels.Gam.Setup;

namespace Home.Core.ViewModels
{
    public class DeviceScanListViewModel : BaseViewModel
    {
        public List<DeviceGroup> _deviceGroupsList;
        private Dictionary<WeltaviaDeviceSeries, DeviceGroup> _deviceGroups;
        private IBleProductManager _productManager;

        public IMvxAsyncCommand<WeltaviaDeviceSeries> ConnectToDeviceGroupCommand
        {
            get;
            private set;
		}

        public IMvxAsyncCommand<WeltaviaDeviceSeries> FixDeviceGroupFirmwareCommand
        {
            get;
            private set;
        }

        public DeviceScanListViewModel(IBleProductManager bleProductManager, IDeviceInfoCoreService devInfoService)
        {
	        _productManager = bleProductManager;
            _deviceGroups = DeviceGroupHelper.GroupDevices(bleProductManager, devInfoService, AppState.IsDemoModeActive);

            ConnectToDeviceGroupCommand = new MvxAsyncCommand<WeltaviaDeviceSeries>(connectToDeviceGroup);
            FixDeviceGroupFirmwareCommand = new MvxAsyncCommand<WeltaviaDeviceSeries>(fixFirmwareForDeviceTypeGroup);
        }

        public List<DeviceGroup> DeviceGroups
        {
            get
            {
                // The list is built on first read and then cached, so it shows the dictionary's
                // values as they were at that moment.
                if (_deviceGroupsList == null)
                {
                    _deviceGroupsList = _deviceGroups.Values.ToList();
                }

                return _deviceGroupsList;
            }
		}

        async Task connectToDeviceGroup(WeltaviaDeviceSeries deviceType)
        {
            switch (deviceType)
            {
                case WeltaviaDeviceSeries.GAM:
                    await NavigationService.Navigate<Connect1ViewModel>();
                    break;
                default:
                    // Only the GAM series has a connect flow, so choosing any other series makes
                    // the command throw.
                    throw new NotImplementedException("Connecting to device type " + deviceType.ToDeviceSeriesString() + " is not implemented");
            }
        }

        async Task fixFirmwareForDeviceTypeGroup(WeltaviaDeviceSeries deviceSeries)
        {
            List<IBleProduct> productList = new List<IBleProduct>();
            foreach (var product in _productManager.BleProductList)
            {
                // The series enum is cast to int because the product reports its series as an int.
                // If no product matches, the recovery screen still opens, with an empty list.
                if (product.IsInRecoveryMode && (int)deviceSeries == product.DeviceSeries)
                {
                    productList.Add(product);
                }
            }

			await NavigationService.Navigate<FirmwareRecoveryViewModel, List<IBleProduct>>(productList);
		}
    }
}
