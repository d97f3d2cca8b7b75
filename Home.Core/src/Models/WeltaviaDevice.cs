/*
 * Bundles a BLE product with its data points and its configured info. The private constructor
 * leaves creation to FromBleProduct, which returns null for a null product.
 */
using ComLib;
using Home.Core.Models.DataPoints;
using Helper.Models.Localisation;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;

namespace Home.Core.Models
{
    public class WeltaviaDevice
    {
        private IMvxLog _log;

        public ConfiguredDeviceInfo DeviceInfo { get; private set; }

        public DeviceDataPoints DataPoints { get; private set; }
        public IBleProduct BleProduct { get; private set; }

        WeltaviaDevice()
        {
            _log = Mvx.Resolve<IMvxLog>();
        }

        /// <summary>
        /// Reuses stored configuration when it is given. Otherwise it builds a fresh
        /// ConfiguredDeviceInfo from the product's UUID, unique id, series, variant and name,
        /// marked with the demo flag passed in. The demo flag has no effect when configuration is
        /// given.
        /// </summary>
        public static WeltaviaDevice FromBleProduct(IBleProduct bleProduct, ConfiguredDeviceInfo configuredDeviceInfo, bool isDemoModeDevice)
        {
            WeltaviaDevice weltaviaDevice = null;

            if (bleProduct != null)
            {
                weltaviaDevice = new WeltaviaDevice();
                weltaviaDevice.BleProduct = bleProduct;

                weltaviaDevice.DataPoints = new DeviceDataPoints(bleProduct, Mvx.Resolve<ILocaStringCache>(), Mvx.Resolve<MvvmCross.Platform.Logging.IMvxLog>());

                if (configuredDeviceInfo != null)
                    weltaviaDevice.DeviceInfo = configuredDeviceInfo;
                else
                    weltaviaDevice.DeviceInfo = new ConfiguredDeviceInfo(bleProduct.Uuid, bleProduct.DeviceUniqueId, bleProduct.DeviceSeries, bleProduct.DeviceVariant, bleProduct.Name, isDemoModeDevice);
            }

            return weltaviaDevice;
        }
    }
}
